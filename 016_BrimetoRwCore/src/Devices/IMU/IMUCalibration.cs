/*
 * Holds the mechanical roll, pitch and yaw offsets of the inertial sensor in radians and removes
 * them from recorded data points. The offsets are found from two orientations captured on side 1
 * and side 2. The relative rotation between the two is built, and the eigenvector whose eigenvalue
 * is nearest 1 is taken as its axis. That axis is turned into roll and pitch, or into yaw.
 * CalibrateRollPitch and CalibrateYaw each fill only their own angles and leave the others zero.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Brimeto.Rw.Core.IMU.Models.Config;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.IMU
{
  public class IMUCalibration
  {
    /// <summary>
    /// All offsets are zero, so ApplyCorrections leaves the data untouched and ToString prints N/A.
    /// </summary>
    public static readonly IMUCalibration None = new IMUCalibration(0, 0, 0);


    private IMUCalibration(double mechanicalRollOffset, double mechanicalPitchOffset, double mechanicalYawOffset)
    {
      this.MechanicalRollOffset = mechanicalRollOffset;
      this.MechanicalPitchOffset = mechanicalPitchOffset;
      this.MechanicalYawOffset = mechanicalYawOffset;
    }

    public double MechanicalRollOffset { get; }
    public double MechanicalPitchOffset { get; }
    public double MechanicalYawOffset { get; }


    /// <summary>
    /// Each correction is applied with the negated offset, and offsets that are exactly zero are
    /// skipped. A nonzero yaw throws only after the roll and pitch corrections have already changed
    /// the data.
    /// </summary>
    public void ApplyCorrections(IList<TrolleyIMUDataPoint> data)
    {
      if (!this.MechanicalRollOffset.Equals(0))
      {
        IMUTrajectory.RollCorrections(data, -this.MechanicalRollOffset);
      }

      if (!this.MechanicalPitchOffset.Equals(0))
      {
        IMUTrajectory.PitchCorrections(data, -this.MechanicalPitchOffset);
      }

      if (!this.MechanicalYawOffset.Equals(0))
      {
        throw new NotSupportedException("yaw offsets are not supported");
      }
    }

    public override string ToString()
    {
      // N/A appears only when all three offsets are exactly zero. Otherwise each offset is shown
      // in degrees with a forced sign: a roll of 0.01 rad prints as Roll+0.57°, and a zero offset
      // prints as ±0.
      if (this.MechanicalYawOffset.Equals(0))
        if (this.MechanicalPitchOffset.Equals(0))
          if (this.MechanicalRollOffset.Equals(0))
            return "Calibration: N/A";

      return string.Format(NumberFormatInfo.InvariantInfo,
                           "Calibration: Roll{0:+0.00°;-0.00°;±0} Pitch{1:+0.00°;-0.00°;±0} Yaw{2:+0.00°;-0.00°;±0}",
                           this.MechanicalRollOffset * 180.0 / Math.PI,
                           this.MechanicalPitchOffset * 180.0 / Math.PI,
                           this.MechanicalYawOffset * 180.0 / Math.PI);
    }
    
    public static IMUCalibration CalibrateRollPitch(CalibrationData calibration)
    {
      /*
       * Based on the captured orientation we are able to derive where IMU Up and IMU 
       * forward map to in a desired ortho matrix.
       * 
       * Then by taking the cross product we can get the remaining rotation.
       * 
       * Since only Up and Forward vectors are available we can't infer the rotation angle.
       * The rotation angle for roll will be set to zero. This means we won't correct for roll,
       * but the remainder will manifest as a relative pitch and yaw error. 
       */
      var rot = GetIntrinsicRotation(calibration);

      /* Since both IMUs face in the same general direction (up), we would expect 
       * that we can find an axis of rotation that corresponds to
       * the mis-alignment of our sensors.
       * 
       * If we are close to that no rotation scenario our axis of rotation
       * will look like <0, 0, 1>, that is a rotation axis along the Z axis of our current coordinate
       * system.
       * 
       * If we vectoraxis angle decompose this matrix we can use this information to determine roll and pitch.*/

      /* Because we know our current yaw capture is likely to be close to identity, we use 
       * this matrix to derive the major axis of rotation in the sensor intrinsic orientation axis space.
       *       
       * 3D space expresses a rotation as an axis and an angle. As such rot is:
       * 
       * rot = Vector * angle
       */
      
      var axis = GetAxisOfRotation(rot).Normalize();

      axis = Math.Sign(axis.Z)*axis; // make sure the axis faces up

      // Derive the rotation axis in a more sane "gravity plumb" space.
      var adjustedAxis = new Vector3D(-axis.Y, -axis.X, axis.Z);

      // Example of the swap above: an axis of (0.1, 0.2, 0.97) becomes (-0.2, -0.1, 0.97) before
      // roll and pitch are taken from it.
      var rollPitch = GetRollPitchFromUpVector(adjustedAxis);

      // Yaw is left zero here; CalibrateYaw supplies it separately.
      return new IMUCalibration(rollPitch[0], rollPitch[1], 0);
    }


    public static IMUCalibration CalibrateYaw(CalibrationData calibration)
    {
      // Yaw uses the same side-to-side rotation axis, without the sign flip or the axis swap that
      // roll and pitch apply.
      var rot = GetIntrinsicRotation(calibration);

      var axis = GetAxisOfRotation(rot).Normalize();

      var yaw = GetYawFromForwardVector(axis);

      return new IMUCalibration(0, 0, yaw);
    }

    
    /// <summary>
    /// Gets the instrinsic rotation between the two collected calibration data points.
    /// 
    /// The idea is to see what happened between our two intrinsic coordinate systems, collection side 1, and collection side 2.
    /// </summary>
    /// <param name="calibration">The calibration.</param>
    /// <returns>Matrix reflecting the intrinsic rotation.</returns>
    private static Matrix3D GetIntrinsicRotation(CalibrationData calibration)
    {
      var s1 = TrolleyIMUDataPoint.ComputeRotationMatrix(calibration.Side1.Yaw,
                                                         calibration.Side1.Pitch,
                                                         calibration.Side1.Roll);

      var s2 = TrolleyIMUDataPoint.ComputeRotationMatrix(calibration.Side2.Yaw,
                                                         calibration.Side2.Pitch,
                                                         calibration.Side2.Roll);
      // For rotation matrices the transpose is the inverse, so this gives the rotation from side 1
      // to side 2; two identical captures yield the identity.
      return s1.Transpose() * s2;
    }


    public static Vector3D GetAxisOfRotation(Matrix3D rot)
    {
      EigenVectorDecomposition e;

      try
      {
        e = new EigenVectorDecomposition(rot);
      }
      catch (Exception ex)
      {
        throw new InvalidDataException("Eigenvalue decomposition did not converge: \n" + ex.Message);
      }

      // A rotation matrix has one eigenvalue of 1, and its eigenvector is the axis. Because the
      // test uses <=, ties go to the later index: for the identity all three eigenvalues are 1,
      // and index 2, the Z axis, is chosen.
      int axisIndex = 0;
      double minDif = double.MaxValue;
      for (int i = 0; i < 3; i++)
      {
        double dif = Math.Abs(e.GetRealEigenValue(i) - 1.0);
        if (dif <= minDif)
        {
          minDif = dif;
          axisIndex = i;
        }
      }

      if (minDif > 0.00001)
      {
        throw new InvalidOperationException("Matrix is does not descirbe a rotation");
      }

      return new Vector3D(e.GetEigenVector(axisIndex));
    }


    internal static double[] GetRollPitchFromUpVector(Vector3D up)
    {
      // Pitch is minus the angle of X against the Y-Z plane, and roll is the angle of the Y-Z part
      // measured from Z. For example, up (0, 0.1, 0.995) gives roll ≈ 0.100 rad and pitch 0.
      var ret = new[]
        {
          0, // roll defaults to 0
          -Math.Atan2(up.X, Math.Sqrt(up.Z * up.Z + up.Y * up.Y))
        };
      
      // also calculate roll 
      ret[0] = Math.Atan2(up.Y, up.Z);
      return ret;
    }


    private static double GetYawFromForwardVector(Vector3D fwdIn)
    {
      return fwdIn.HorizontalAngle();
    }
  }
}
