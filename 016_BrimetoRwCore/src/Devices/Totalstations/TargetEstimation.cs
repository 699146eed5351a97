/*
 * Simulates total-station readings of reference points seen from a trolley and uses them to
 * measure how well a rigid-body fit recovers a known setup. GetPoint moves a world point into the
 * instrument frame and rotates it by slew, slope and Hz. GetAngularOffsets places the trolley with
 * a known scaled rotation and offset and simulates readings of three axis points. It then fits a
 * transform to the readings and reports how far the fitted angles and translation are from the
 * known ones. Both methods change the shared trolley's state.
 */
using System;
using System.Collections.Generic;
using Brimeto.Rw.Core.Devices.Prisms;
using Brimeto.Rw.Core.Devices.Totalstations;
using Brimeto.Rw.Core.Devices.Trolleys;
using Brimeto.Rw.Core.Regression.RigidBody;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.Totalstations
{
  public class TargetEstimation
  {
    private readonly GEDOCE20 _trolley;
    private readonly ITotalstation _totalStation;

    public TargetEstimation(GEDOCE20 trolley, ITotalstation totalstation)
    {
      this._totalStation = totalstation;
      this._trolley = trolley;
      // Every GetPoint call expects the left side as the chainage reference, and the first
      // overload sets it again.
      this._trolley.PositionReferenceChainage = Side.Left;
    }

    public SphericalPoint GetPoint(
      Point3D referencePoint,
      Point3D currentPosition,
      Vector3D direction,
      Angle inclination,
      double gauge,
      Angle Slope,
      Angle Slew,
      Angle Hz)
    {
      this._trolley.InclinationValue = inclination;
      this._trolley.GaugeValue = gauge;
      this._trolley.PositionReferenceChainage = Side.Left;
      // The trolley's position must be updated before the second overload converts points through
      // it.
      this._trolley.CalculateTotalPosition(null, currentPosition, direction);
      return this.GetPoint(referencePoint, Slope, Slew, Hz);
    }

    public SphericalPoint GetPoint(
      Point3D ReferencePoint,
      Angle Slope,
      Angle Slew,
      Angle Hz)
    {
      Point3D ts = this._trolley.ConvertToOrigin(ReferencePoint, Abscissa.Unknown, Ordinate.TrackTop, CoordinateSystem.Worldcoordinates);
      ts = this._totalStation.CalculateFromOrigin(ts);
      // Rotations do not commute, so the order Y (slew), X (slope), Z (Hz) is part of the result.
      ts = ts.RotateAboutOrigin(Vector3D.YAxis, Slew.Rad);
      ts = ts.RotateAboutOrigin(Vector3D.XAxis, Slope.Rad);
      ts = ts.RotateAboutOrigin(Vector3D.ZAxis, Hz.Rad);
      return (SphericalPoint) ts;
    }

    public EstimationError GetAngularOffsets(Matrix3D rotation, double scale, Vector3D offset)
    {
      // The known similarity transform is scale * rotation * p + offset.
      Func<Point3D, Point3D> transform = p => scale * rotation * p + offset;
      Point3D cts = this._totalStation.CalculateFromOrigin(new Point3D(0.0, 0.0, 0.0));
      this._trolley.CalculateTotalPosition(null, transform(cts), this._trolley.DirectionVector);
      // Three points 10 units along each axis give the regression non-collinear pairs.
      Point3D[] referenceElements = new Point3D[3]
      {
        transform(new Point3D(10.0, 0.0, 0.0)),
        transform(new Point3D(0.0, 10.0, 0.0)),
        transform(new Point3D(0.0, 0.0, 10.0))
      };
      Matrix3D estimatedRotation;
      double estimatedScale;
      Vector3D estimatedTranslation;
      RigidBodyRegression.GetTransformation3D(this.GetDoublets(referenceElements).ToArray(), out estimatedRotation, out estimatedScale, out estimatedTranslation);
      double[] expectedAngles = rotation.EulerAnglesFromRotationMatrix();
      double[] estimatedAngles = estimatedRotation.EulerAnglesFromRotationMatrix();
      // Euler angle errors are differences between the estimated and expected angles, element by
      // element, passed to EstimationError in the order first, second, third.
      double thirdAngleOffset = estimatedAngles[2] - expectedAngles[2];
      double firstAngleOffset = estimatedAngles[0] - expectedAngles[0];
      double secondAngleOffset = estimatedAngles[1] - expectedAngles[1];
      Vector3D vector3D = estimatedTranslation - offset;
      return new EstimationError(Angle.FromRad(firstAngleOffset), Angle.FromRad(secondAngleOffset), Angle.FromRad(thirdAngleOffset), vector3D);
    }

    private List<RigidBodyRotationPointDoublet> GetDoublets(Point3D[] refPoints)
    {
      List<RigidBodyRotationPointDoublet> doublets = new List<RigidBodyRotationPointDoublet>();
      foreach (Point3D refPoint in refPoints)
      {
        SphericalPoint point = this.GetPoint(refPoint, Angle.Zero, Angle.Zero, Angle.Zero);
        // Each pair has weight 1.0 and matches the simulated reading, taken with zero slope, slew
        // and Hz, to its reference point.
        doublets.Add(new RigidBodyRotationPointDoublet(1.0, (Point3D) point, refPoint));
      }
      return doublets;
    }
  }
}
