/*
 * Treats two files as the same entry when their paths relative to the data folder match ignoring
 * case, so "Logs\A.txt" and "logs\a.txt" pair up; nulls match only each other.
 */
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

namespace Brimeto.Callarel.ServiceManager.Sdk.Models;

public class FileNameWithRelativePathComparer : IEqualityComparer<IFile>
{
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

    return string.Equals(x.RelativePath,
                         y.RelativePath,
                         StringComparison.OrdinalIgnoreCase);
  }

  public int GetHashCode(IFile obj)
  {
    // Invariant lower-casing keeps the hash in step with the case-insensitive Equals; a null file
    // or null path hashes to 0.
    return obj?.RelativePath?.ToLowerInvariant().GetHashCode() ?? 0;
  }
}
