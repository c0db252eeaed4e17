/*
 * Declares an empty FileInfo class, which code in this namespace finds before System.IO.FileInfo.
 */
namespace telmeRex.Services.Models;

public class FileInfo;
