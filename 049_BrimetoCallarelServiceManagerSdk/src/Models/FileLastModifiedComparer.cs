/*
 * Decides whether two files count as the same version by last-write time, allowing up to two
 * seconds of drift. When built with a file system service, it ignores the times held on the IFile
 * objects and rereads each file's write time from disk by its FullPath. Without one, it compares
 * the stored LastModifiedUtc values. Nulls compare equal only to each other.
 */
using Brimeto.Callarel.ServiceManager.Sdk.Extensions;
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

namespace Brimeto.Callarel.ServiceManager.Sdk.Models;

public class FileLastModifiedComparer : IEqualityComparer<IFile>
{
  public FileLastModifiedComparer() { }

  public FileLastModifiedComparer(IFileSystemService fileSystemService)
  {
    _fileSystemService = fileSystemService;
  }

  private readonly IFileSystemService _fileSystemService;
  /// <summary>
  /// This is the drift allowed either way: write times 0.4 s and 2.3 s past a minute differ by 1.9
  /// s and match, while 0.4 s and 2.5 s differ by 2.1 s and do not.
  /// </summary>
  private readonly TimeSpan _allowedTimeDifference = TimeSpan.FromSeconds(2);

  public bool Equals(IFile x, IFile y)
  {
    if (x == null && y == null)
    {
      return true;
    }
    if (x == null || y == null)
    {
      return false;
    }

    // When file system service is available, get current file metadata for consistency
    if (_fileSystemService != null)
    {
      // The service is only checked for presence. Times come from fresh FileInfo reads, so each
      // call touches the disk and sees edits made after the IFile was built.
      var fileInfoX = new FileInfo(x.FullPath);
      var fileInfoY = new FileInfo(y.FullPath);

      var modifiedUtcX = fileInfoX.GetLastWriteTimeUtcWithConsistency();
      var modifiedUtcY = fileInfoY.GetLastWriteTimeUtcWithConsistency();

      var timeDifference = modifiedUtcX - modifiedUtcY;
      return Math.Abs(timeDifference.TotalSeconds) <= _allowedTimeDifference.TotalSeconds;
    }

    // Fallback to original IFile properties
    var origTimeDifference = x.LastModifiedUtc - y.LastModifiedUtc;
    return Math.Abs(origTimeDifference.TotalSeconds) <= _allowedTimeDifference.TotalSeconds;
  }

  public int GetHashCode(IFile obj)
  {
    // Equality allows drift across second boundaries, so hashes cannot depend on the time. The
    // write time is not read here either: each read sleeps at least 333 ms.
    return 0;
  }
}
