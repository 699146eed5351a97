/*
 * Reports a projection whose angle is not perpendicular and keeps the projection result for
 * callers. The message converts ProjectionTangentAngle from radians to degrees, so π/4 shows as
 * 45°. A null result is allowed and gives a message without an angle. The two subclasses add
 * nothing, but let callers catch the chainage-line and track cases separately, or both through the
 * base type.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core.Projections;

namespace Brimeto.Rw.Core.Exceptions
{
  /// <summary>
  ///   Exception that is thrown if the projection of the position is not perpendicular
  /// </summary>
  public class ProjectionNotPerpendicularException : Exception
  {
    public BSplineProjectionResult ProjectionResult { get; private set; }

    public ProjectionNotPerpendicularException(BSplineProjectionResult projectionResult) : base(CreateMessage(projectionResult))
    {
      ProjectionResult = projectionResult;
    }

    private static string CreateMessage(BSplineProjectionResult projectionResult)
    {
      return projectionResult != null
               ? string.Format(CultureInfo.InvariantCulture, "Projection angle {0}° is not perpendicular.",
                               projectionResult.ProjectionTangentAngle*180.0/Math.PI)
               : "Projection angle is not perpendicular.";
    }
  }

  public class ProjectionToChainageLineNotPerpendicularException : ProjectionNotPerpendicularException
  {
    public ProjectionToChainageLineNotPerpendicularException(BSplineProjectionResult projectionResult) : base(projectionResult)
    {
    }
  }

  public class ProjectionToTrackNotPerpendicularException : ProjectionNotPerpendicularException
  {
    public ProjectionToTrackNotPerpendicularException(BSplineProjectionResult projectionResult) : base(projectionResult)
    {
    }
  }
}
