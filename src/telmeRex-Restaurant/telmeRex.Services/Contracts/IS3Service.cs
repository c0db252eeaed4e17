/*
 * Storage contract that uploads a stream under a key name, returning a string, and deletes by key
 * name.
 */
namespace telmeRex.Services.Contracts;

public interface IS3Service
{
    Task<string> UploadFileAsync(Stream stream, string keyName);
    Task DeleteFileAsync(string keyName);
}
