/*
 * Compares files by byte count alone, through the same pair of methods an equality comparer has.
 * Two null files, or two files whose Size is null, count as equal; a null against a value does
 * not.
 */
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

namespace Brimeto.Callarel.ServiceManager.Sdk.Models;

public class FileSizeComparer
{
  public bool Equals(IFile x, IFile y)
  {
    if (x?.Size == null && y?.Size == null)
    {
      return true;
    }

    if (x?.Size == null || y?.Size == null)
    {
      return false;
    }

    return x.Size.Value.Equals(y.Size.Value);
  }

  public int GetHashCode(IFile obj)
  {
    return obj?.Size?.GetHashCode() ?? 0;
  }
}
