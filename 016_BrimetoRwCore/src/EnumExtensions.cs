/*
 * Tests whether every bit of a flag is set in an enum value, comparing both as unsigned 64-bit
 * integers; a zero flag always matches.
 */
using System;

namespace Brimeto.Rw.Core
{
  public static class EnumExtensions
  {
    /// <summary>
    /// Flag based enum extension.
    /// </summary>
    public static bool HasFlag(this Enum thisValue, Enum flag)
    {
      ulong v = Convert.ToUInt64(flag);
      return (Convert.ToUInt64(thisValue) & v) == v;
    }
  }
}
