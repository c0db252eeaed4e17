/*
 * Uploads and deletes objects in the one bucket named in the S3 settings, under keys the caller
 * supplies. Both operations first reject a blank key and then call the injected S3 client.
 * Failures are logged with the bucket and key and then rethrown. The exception is a not-found
 * error on delete, which is only logged at debug level.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Amazon.S3;
using Amazon.S3.Model;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.Services.Contracts;

namespace telmeRex.Services;

public class S3Service : IS3Service
{
    private ILogger<S3Service> _logger;
    private IAmazonS3 _s3Client;
    private readonly S3Settings _settings;

    public S3Service(ILogger<S3Service> logger, IAmazonS3 s3Client, IOptions<S3Settings> options)
    {
        _logger = logger;
        _s3Client = s3Client;
        _settings = options.Value;
    }

    public async Task<string> UploadFileAsync(Stream stream, string keyName)
    {
        Validate(keyName);

        // With AutoCloseStream set to false, the caller's stream stays open after the upload, so
        // the caller still owns it and must dispose it; chunk encoding is turned off for this
        // request.
        var request = new PutObjectRequest
        {
            BucketName = _settings.Bucket,
            Key = keyName,
            InputStream = stream,
            AutoCloseStream = false,
            UseChunkEncoding = false
        };

        try
        {
            await _s3Client.PutObjectAsync(request);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to upload file to S3 at s3://{Bucket}/{Key}", _settings.Bucket, keyName);
            throw;
        }

        // Returns the same key it was given, not a URL.
        return keyName;
    }

    /// <summary>
    /// Удаление объекта из бакета S3
    /// </summary>
    /// <returns>
    /// Task
    /// Void
    /// </returns>
    public async Task DeleteFileAsync(string keyName)
    {
        Validate(keyName);  

        try
        {
            await _s3Client.DeleteObjectAsync(_settings.Bucket, keyName);
            _logger.LogInformation("Deleted from S3: s3://{Bucket}/{Key}", _settings.Bucket, keyName);
        }
        // если объект не найден, просто return чтобы не выбрасывать исключения
        catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            // Deleting a missing key therefore completes without error, so deleting one key twice
            // does not throw.
            _logger.LogDebug("The file with key {key} was not found or has already been deleted", keyName);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to delete S3 object s3://{Bucket}/{Key}", _settings.Bucket, keyName);
            throw;
        }
    }
    
    
    /// <summary>
    /// Throws ArgumentException naming keyName for null, empty or whitespace keys; no other
    /// characters are checked.
    /// </summary>
    private static void Validate(string keyName)
    {
        if (string.IsNullOrWhiteSpace(keyName))
            throw new ArgumentException("keyName is required.", nameof(keyName));
    }
}
