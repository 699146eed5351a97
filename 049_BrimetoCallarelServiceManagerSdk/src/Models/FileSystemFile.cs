/*
 * Snapshots one file on disk as an IFile: the constructor requires the file to exist, then records
 * its full path, length, last-write time in UTC and its path relative to the given data folder.
 * The values are read once, so later changes to the file do not show up here.
 */
using Brimeto.Callarel.ServiceManager.Sdk.Extensions;
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;
using Brimeto.Callarel.Validation;

namespace Brimeto.Callarel.ServiceManager.Sdk.Models;

public class FileSystemFile : IFile, ILastModifiedFile
{
  private readonly string _fullPath;
  private readonly long _size;
  private readonly DateTime _lastModified;
  private readonly string _relativePath;

  public FileSystemFile(string fullPath, string dataPath)
  {
    // Checked first so the FileInfo reads below run against a file that exists.
    File.Exists(fullPath).Guard("File does not exist", nameof(fullPath));

    var fileInfo = new FileInfo(fullPath);
    _fullPath = fileInfo.FullName;
    _size = fileInfo.Length;
    _lastModified = fileInfo.GetLastWriteTimeUtcWithConsistency();
    _relativePath = fileInfo.FullName.GetRelativePath(dataPath);
  }

  public string RelativePath => _relativePath;
  public long? Size => _size;
  public DateTimeOffset LastModifiedUtc => _lastModified;
  public string FullPath => _fullPath;
}
