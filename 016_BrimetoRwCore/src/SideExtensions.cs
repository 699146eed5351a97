/*
 * Maps Left to Right and Right to Left; every other Side value, including Unknown, maps to
 * Unknown.
 */
using System.Diagnostics.Contracts;

namespace Brimeto.Rw.Core
{
  public static class SideExtensions
  {
    [Pure]
    public static Side Opposite(this Side side)
    {
      switch (side)
      {
        case Side.Left:
          return Side.Right;

        case Side.Right:
          return Side.Left;

        default:
          return Side.Unknown;
      }
    }
  }
}
