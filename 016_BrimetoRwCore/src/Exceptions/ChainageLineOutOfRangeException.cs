/*
 * Reports that a chainage line lies entirely out of range at one end of an axis. The
 * invariant-formatted message names that end as start or end and shows distance in metres with
 * three decimals. The projection angle in radians is kept only as a property and does not appear
 * in the text.
 */
using System;
using System.Globalization;

namespace Brimeto.Rw.Core.Exceptions
{
  /// <summary>
  ///   Thrown if a chainage line for extrapolation is completely out of range
  /// </summary>
  [Serializable]
  public sealed class ChainageLineOutOfRangeException : Exception
  {
    public ChainageLineOutOfRangeException(bool isStart, double distance, double projectionAngleRad)
      : base(CreateMessage(isStart, distance))
    {
      IsStart            = isStart;
      Distance           = distance;
      ProjectionAngleRad = projectionAngleRad;
    }

    private static string CreateMessage(bool isStart, double distance)
    {
      string side = isStart ? "start" : "end";

      return string.Format(NumberFormatInfo.InvariantInfo,
                           "chainage line is completely out of range; axis {0} is {1:F3}m far away",
                           side, distance);
    }

    public bool IsStart { get; }

    public double Distance { get; }

    public double ProjectionAngleRad { get; }
  }
}
