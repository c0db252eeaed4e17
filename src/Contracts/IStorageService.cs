/*
 * Declares file storage operations: saving streams, deleting files, splitting file names and
 * hashing stream content.
 */
namespace telmeRex.Services.Contracts;

public interface IStorageService
{
    public void DeleteFile(string fullPath);
    /// <summary>
    /// Each of these overloads takes either a full path or a path plus a file name.
    /// </summary>
    public void DeleteFile(string path, string fileName);
    public Task SaveFileAsync(Stream stream, string fullPath);
    public Task SaveFileAsync(Stream stream, string path, string fileName);
    public string GetExtension(string fileName);
    public string GetFileNameWithoutExtension(string fileName);
    public Task<string> GetHashAsync(Stream stream);
}
