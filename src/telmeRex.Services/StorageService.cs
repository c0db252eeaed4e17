/*
 * Wraps file-system calls behind IStorageService. It deletes and saves files either by full path
 * or by folder plus file name, and the folder-plus-name overloads join the parts with Path.Combine
 * before forwarding. It also reports a stream's MD5 digest as a lowercase hex string.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using telmeRex.Services.Contracts;
using System.Security.Cryptography;

namespace telmeRex.Services;

public class StorageService : IStorageService
{
    public void DeleteFile(string fullPath)
    {
        File.Delete(fullPath);
    }

    public void DeleteFile(string path, string fileName)
    {
        DeleteFile(Path.Combine(path, fileName));
    }

    public async Task SaveFileAsync(Stream stream, string path)
    {
        // FileMode.Create replaces any existing file at this path.
        await using var fs = new FileStream(path, FileMode.Create);
        await stream.CopyToAsync(fs);
    }

    public async Task SaveFileAsync(Stream stream, string path, string fileName)
    {
        await SaveFileAsync(stream, Path.Combine(path, fileName));
    }

    public string GetExtension(string fileName)
    {
        return Path.GetExtension(fileName);
    }

    public string GetFileNameWithoutExtension(string fileName)
    {
        return Path.GetFileNameWithoutExtension(fileName);
    }

    public async Task<string> GetHashAsync(Stream stream)
    {
        using var md5 = MD5.Create();
        // The hyphen-separated hex from BitConverter is joined and lowercased, giving 32
        // characters.
        return BitConverter.ToString(await md5.ComputeHashAsync(stream)).Replace("-", "").ToLowerInvariant();
    }
}
