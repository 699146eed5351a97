/*
 * Computes the offset to add to a raw prism measurement, made up of the prism constant, an
 * optional weather and curvature correction, and the prism's lever arm. CalculateTargetOffset
 * looks for a trolley among the instrument's devices and falls back to a station point. The
 * trolley supplies the inclination and gradient that tilt the lever arm. ApplyWeatherCorrection
 * runs on the spherical form of the point after the prism constant is removed.
 */
using System;
using System.Linq;
using Brimeto.Rw.Core.Devices.Prisms;
using Brimeto.Rw.Core.Devices.Totalstations;
using Brimeto.Rw.Core.Devices.Trolleys;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.Totalstations
{
  public static class ITotalstationExtensions
  {
    public static Point3D CalculateTargetOffset(this ITotalstation totalstation, Point3D point, Prism prism)
    {
      if (totalstation == null)
        throw new ArgumentNullException(nameof (totalstation));
      if (prism == null)
        throw new ArgumentNullException(nameof (prism));
      ITrolley trolley = totalstation.FindDevicesByType<ITrolley>().FirstOrDefault<ITrolley>();
      StationPoint stationPoint = totalstation.FindDevicesByType<StationPoint>().FirstOrDefault<StationPoint>();
      Angle inclination = Angle.Zero;
      Angle gradient = Angle.Zero;
      // At least one of the two devices is required; if both exist the trolley is used, because
      // every later branch tests the trolley first.
      if (trolley == null && stationPoint == null)
        throw new InvalidOperationException("No trolley found!");
      if (trolley != null)
      {
        AffineTransform3D rebdToTtd = trolley.CreateTransformationMatrixFromOrigin(Abscissa.RailfixedInner, Ordinate.TrackTop, CoordinateSystem.PerpendicularTrolley);
        AffineTransform3D tsToTtd = totalstation.CreateTransformationMatrixToOrigin();
        // The two M13 entries are summed, negated and used directly as radians.
        inclination = Angle.FromRad(-(rebdToTtd.Transformation.M13 + tsToTtd.Transformation.M13));
        if (inclination.IsUndefined)
          throw new InvalidOperationException("Inclination sensor is not set!");
        if (inclination.Deg < -30.0 || inclination.Deg > 30.0)
          throw new ArgumentOutOfRangeException(string.Format(System.Globalization.NumberFormatInfo.InvariantInfo, "invalid inclination {0:F3}°", inclination.Deg));
        gradient = trolley.GradientValue;
      }
      double length = ((Vector3D) point).Length();
      Point3D point3D = point;
      // A zero-length point has no direction to convert to spherical form, so this step is skipped
      // and point3D stays the zero vector, leaving only the lever-arm term.
      if (!length.Equals(0.0))
      {
        SphericalPoint sphericalPoint = (SphericalPoint) point3D;
        point3D = (Point3D) new SphericalPoint(sphericalPoint.Distance - prism.PrismConstant, sphericalPoint.Hz, sphericalPoint.V);
        point3D = totalstation.ApplyWeatherCorrection(point3D);
        // Subtracting the raw point leaves only the correction; e.g. a 50 m slope distance with a
        // 0.03 m prism constant becomes 49.97 m before weather scaling.
        point3D -= point;
      }
      if (trolley != null)
      {
        // The sign of X picks how the lever arm is applied: for negative X the inclination is
        // negated and all components are added; otherwise X and Y are subtracted and Z is added.
        if (point.X < 0.0)
        {
          Point3D prismOffset = prism.CalculateToOrigin(new Point3D(0.0, 0.0, 0.0));
          Point3D inclined = prismOffset.RotateAboutOrigin(Vector3D.YAxis, inclination.Rad);
          Point3D rotated = inclined.RotateAboutOrigin(Vector3D.XAxis, -gradient.Rad);
          return point3D + rotated;
        }
        Point3D prismPoint = prism.CalculateToOrigin(new Point3D(0.0, 0.0, 0.0));
        Point3D inclinedPoint = prismPoint.RotateAboutOrigin(Vector3D.YAxis, -inclination.Rad);
        Point3D rotatedPoint = inclinedPoint.RotateAboutOrigin(Vector3D.XAxis, -gradient.Rad);
        return new Point3D(point3D.X - rotatedPoint.X, point3D.Y - rotatedPoint.Y, point3D.Z + rotatedPoint.Z);
      }
      // Without a trolley the lever arm is not rotated and uses the same signs as the non-negative
      // X branch.
      Point3D stationPrismPoint = prism.CalculateToOrigin(new Point3D(0.0, 0.0, 0.0));
      return new Point3D(point3D.X - stationPrismPoint.X, point3D.Y - stationPrismPoint.Y, point3D.Z + stationPrismPoint.Z);
    }

    private static Point3D ApplyWeatherCorrection(this ITotalstation totalstation, Point3D pt)
    {
      // Returns the point unchanged unless weather is present and enabled.
      if (totalstation.Weather != null && totalstation.Weather.IsEnabled)
      {
        SphericalPoint sphericalPoint = (SphericalPoint) pt;
        double curvature = totalstation.Weather.AtmosphericCorrection.Curvature ? 1.0 : 0.0;
        double refraction = totalstation.Weather.AtmosphericCorrection.Refraction;
        double distance = sphericalPoint.Distance * totalstation.Weather.DistanceScale;
        // The V reduction is (c - k) * d / 12756274 rad, where c is 1 with curvature on and 0
        // otherwise, and d is the scaled distance; e.g. c = 1, k = 0.13, d = 1000 gives about
        // 6.8e-5 rad.
        Angle v = sphericalPoint.V - Angle.FromRad((curvature - refraction) * distance / 12756274.0);
        pt = (Point3D) new SphericalPoint(distance, sphericalPoint.Hz, v);
      }
      return pt;
    }
  }
}
