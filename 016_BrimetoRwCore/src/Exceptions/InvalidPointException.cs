/*
 * Carries which point of a series failed, by index and value, and the reason it was rejected.
 */
using System;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Exceptions
{
  /// <summary>
  ///   Exception that is thrown if a point of a point series is invalid.
  /// </summary>
  public class InvalidPointException : Exception
  {

    /// <summary>
    /// DirectionChange is 1 and no member has the value 0, so default(Reason) names no reason.
    /// </summary>
    public enum Reason
    {
      DirectionChange = 1
    }

    /// <summary>
    /// Uses the reason's name as the message, so DirectionChange yields the text DirectionChange.
    /// </summary>
    public InvalidPointException(Reason cause, int pointIndex, Point3D point):this(cause,pointIndex, point, cause.ToString())
    {
    }

    public InvalidPointException(Reason cause, int pointIndex, Point3D point, string message):base(message)
    {
      Cause      = cause;
      PointIndex = pointIndex;
      Point      = point;
    }

    /// <summary>
    ///   Gets the exception reason.
    /// </summary>
    /// <value>
    ///   The exception reason.
    /// </value>
    public Reason Cause { get; }

    /// <summary>
    /// Gets the index of the point which caused the exception.
    /// </summary>
    /// <value>
    /// The index of the point.
    /// </value>
    public int PointIndex { get; }

    /// <summary>
    /// Gets the point which caused the exception.
    /// </summary>
    /// <value>
    /// The point.
    /// </value>
    public Point3D Point { get; }
  }
}
