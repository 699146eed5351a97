/*
 * Derives a sensor's attitude and gyro bias from averaged standstill readings, using gravity for
 * tilt and earth rotation for heading. The one-sided solver takes tilt from the accelerometer and
 * yaw from the horizontal part of the gyro mean. The two-sided solvers compare readings taken
 * before and after a turn to separate bias from earth rate, one by integrating the turn and the
 * other by iterating. Each returns an AlignmentEx bundling bias, expected earth rate, rotation and
 * metadata, which ImuIntegrator2 consumes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Brimeto.Rw.Core.IMU.Models;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.IMU.AlignmentExternal
{
    public struct AlignmentMetaData
    {
        public readonly int DurationInSeconds;
        public readonly int StartTime;
        public readonly double Latitude;
        public readonly bool OneSided;

        public AlignmentMetaData(int durationInSeconds, int startTime, double latitude, bool oneSided)
        {
            this.DurationInSeconds = durationInSeconds;
            this.StartTime = startTime;
            this.Latitude = latitude;
            this.OneSided = oneSided;
        }
    }


    public class AlignmentEx
    {
        AlignmentMetaData _metadata;

        /// <summary>
        /// Earth's rotation rate in rad/s; the bias solvers compare measured gyro means against its
        /// magnitude.
        /// </summary>
        public const double AbsoluteRate = 7.292115e-5;



        public static AlignmentEx GetAlignmentOneSided(Vector3D accelerometer, Vector3D gyrometer, AlignmentMetaData metadata)
        {
            if (!metadata.OneSided)
                metadata = new AlignmentMetaData(metadata.DurationInSeconds, metadata.StartTime, metadata.Latitude, true);

            // A level sensor reads the gravity reaction along -Z, e.g. (0, 0, -9.81) gives pitch
            // atan2(0, 9.81) = 0 and roll asin(0) = 0.
            double meanPitch = Math.Atan2(accelerometer.Y, -accelerometer.Z);
            double meanRoll = Math.Asin(-accelerometer.X / accelerometer.Length());

            Matrix3D toBaseRotation = Matrix3D.Rotate(Vector3D.YAxis, meanRoll) * Matrix3D.Rotate(Vector3D.XAxis, meanPitch);
            var aInBase = toBaseRotation * gyrometer;
            // After levelling, the horizontal gyro part points along the earth rate's north
            // component, so its direction gives the heading.
            var meanYaw = -Math.Atan2(aInBase.Y, aInBase.X);

            // flip sign on heading
            Matrix3D fromBaseRotation = toBaseRotation.Transpose() * Matrix3D.Rotate(Vector3D.ZAxis, -meanYaw);

            // North and down components of the earth rate. At latitude 0 this is (AbsoluteRate, 0,
            // 0), and near pi/2 it approaches (0, 0, -AbsoluteRate).
            Vector3D earthRateNED = AbsoluteRate * new Vector3D(Math.Cos(metadata.Latitude), 0, -Math.Sin(metadata.Latitude));

            // Bias here is the expected earth rate rotated into sensor axes minus the measured
            // gyro mean.
            return new AlignmentEx(fromBaseRotation * earthRateNED - gyrometer, earthRateNED, new PseudoQuaternion(fromBaseRotation.Transpose()), metadata);
        }


        public static AlignmentEx GetAlignment2Sided2(Vector3D accelerometerSide1, Vector3D gyrometerSide1,  Vector3D accelerometerSide2, Vector3D gyrometerSide2, List<ImuRawDataMessage> intermediateData, AlignmentMetaData metadata)
        {
            // Side one's one-sided alignment serves only as the start attitude for integrating the
            // turn.
            var alig = AlignmentEx.GetAlignmentOneSided(accelerometerSide1, gyrometerSide1, new AlignmentMetaData(metadata.DurationInSeconds, metadata.StartTime, metadata.Latitude, true));

            var int2 = new ImuIntegrator2(alig);
            foreach (var item in intermediateData)
                int2.WriteMessage(item);

            // Relative rotation between the attitude after the turn and the start attitude, i.e.
            // the turn the sensor made.
            Matrix3D gyroToBase = int2.Rotation.GetRotationMatrix().Transpose() * alig.Rotation.GetRotationMatrix();

            // Rotates the turn axis onto Z so the turn becomes a plane rotation by its angle.
            Matrix3D baseRotation = Matrix3D.Rotate(new PseudoQuaternion(gyroToBase).Axis, Vector3D.ZAxis);

            // go to nominal frame
            var Side1vE = baseRotation * gyrometerSide1;
            var Side2vE = baseRotation * gyrometerSide2;

            // rotate horizontal plane on z-axis
            var rotM = Matrix2D.Rotate(new PseudoQuaternion(gyroToBase).Angle);
            var repP = (rotM - Matrix2D.Identity).Invert() * (rotM * new Point2D(Side1vE.X, Side1vE.Y) - new Point2D(Side2vE.X, Side2vE.Y));

            // The Z bias follows from the earth rate's known length: the remaining Z component is
            // ±sqrt(AbsoluteRate² - horizontal²) with side one's sign. If the horizontal residual
            // exceeds AbsoluteRate, Math.Sqrt returns NaN.
            var correctedSide1vE = Side1vE.Z - Math.Sign(Side1vE.Z) * Math.Sqrt(AbsoluteRate * AbsoluteRate - (Side1vE.X - repP.X) * (Side1vE.X - repP.X) - (Side1vE.Y - repP.Y) * (Side1vE.Y - repP.Y));

            // fix bias
            var b = baseRotation.Transpose() * new Vector3D(repP.X, repP.Y, correctedSide1vE);

            // find base orientation
            double meanPitch = accelerometerSide1.Angle(-Vector3D.ZAxis);
            // Tilts about the axis perpendicular to gravity and -Z. When the angle is at most
            // 1e-10 that cross product is near zero, so X serves as the axis for the tiny angle.
            Matrix3D toBaseRotation = Matrix3D.Rotate(meanPitch > 1e-10 ? accelerometerSide1.CrossProduct(-Vector3D.ZAxis) : Vector3D.XAxis, meanPitch);
            var aInBase = toBaseRotation * (gyrometerSide1 - b);
            var meanYaw = -Math.Atan2(aInBase.Y, aInBase.X);

            // flip sign on heading
            Matrix3D fromBaseRotation = toBaseRotation.Transpose() * Matrix3D.Rotate(Vector3D.ZAxis, -meanYaw);

            Vector3D earthRateNED = AbsoluteRate * new Vector3D(Math.Cos(metadata.Latitude), 0, -Math.Sin(metadata.Latitude));
            // Here Bias is side one's measured mean minus the true earth rate in sensor axes,
            // which is what ImuIntegrator2 subtracts for two-sided alignments.
            return new AlignmentEx(b, earthRateNED, new PseudoQuaternion(fromBaseRotation.Transpose()), metadata);


        }

        public static AlignmentEx GetAlignment2Sided(Vector3D accelerometerSide1, Vector3D gyrometerSide1, Vector3D accelerometerSide2, Vector3D gyrometerSide2, AlignmentMetaData metadata)
        {
            if (metadata.OneSided)
                metadata = new AlignmentMetaData(metadata.DurationInSeconds, metadata.StartTime, metadata.Latitude, false);

            double meanPitchSide1 = accelerometerSide1.Angle(-Vector3D.ZAxis);
            Matrix3D toBaseRotationSide1 = Matrix3D.Rotate(meanPitchSide1 > 1e-10 ? accelerometerSide1.CrossProduct(-Vector3D.ZAxis) : Vector3D.XAxis, meanPitchSide1);

            double meanPitchSide2 = accelerometerSide2.Angle(-Vector3D.ZAxis);
            Matrix3D toBaseRotationSide2 = Matrix3D.Rotate(meanPitchSide2 > 1e-10 ? accelerometerSide2.CrossProduct(-Vector3D.ZAxis) : Vector3D.XAxis, meanPitchSide2);

            Vector3D earthRateNED = AbsoluteRate * new Vector3D(Math.Cos(metadata.Latitude), 0, -Math.Sin(metadata.Latitude));

            Vector3D bias = Vector3D.Zero;
            Vector3D biasOld = Vector3D.Undefined;
            double meanYawSide2 = 0;

            // Starts from zero bias and alternates yaw and bias estimates until the bias estimate
            // changes by less than 1e-12; Undefined forces the first pass.
            while (biasOld.IsUndefined || (biasOld.Length() > 1e-12))
            {
                var aInBase1 = toBaseRotationSide1 * (gyrometerSide1 - bias);
                var aInBase2 = toBaseRotationSide2 * (gyrometerSide2 - bias);
                var meanYawSide1 = -Math.Atan2(aInBase1.Y, aInBase1.X);
                meanYawSide2 = -Math.Atan2(aInBase2.Y, aInBase2.X);

                var b1 = gyrometerSide1 - toBaseRotationSide1.Transpose() * Matrix3D.Rotate(Vector3D.ZAxis, -meanYawSide1) * earthRateNED;
                var b2 = gyrometerSide2 - toBaseRotationSide2.Transpose() * Matrix3D.Rotate(Vector3D.ZAxis, -meanYawSide2) * earthRateNED;

                biasOld = 0.5 * (b1 + b2) - bias;
                // Each side's bias is its gyro mean minus the earth rate rotated into that side's
                // axes, and their average becomes the next estimate.
                bias = 0.5 * (b1 + b2);
            }

            var aInBase21 = toBaseRotationSide2 * (gyrometerSide2 - bias);
            var meanYawSide21 = -Math.Atan2(aInBase21.Y, aInBase21.X);
            // The final attitude is side two's, built from its yaw and tilt with the converged
            // bias.
            var mt = Matrix3D.Rotate(Vector3D.ZAxis, meanYawSide21) * Matrix3D.Rotate(meanPitchSide2 > 1e-10 ? accelerometerSide2.CrossProduct(-Vector3D.ZAxis) : Vector3D.XAxis, meanPitchSide2);

            return new AlignmentEx(bias, earthRateNED, new PseudoQuaternion(mt), metadata);

        }


        AlignmentEx(Vector3D bias, Vector3D earthRate, PseudoQuaternion rotation, AlignmentMetaData metaData)
        {
            this._metadata = metaData;
            this.EarthRate = earthRate;
            this.Bias = bias;
            // Counts as plausible when the bias is shorter than 1.458423e-5, which is one fifth of
            // AbsoluteRate.
            this.EarthRatePlausible = Bias.Length() < 1.458423e-5;
            this.Rotation = rotation;
        }

        public PseudoQuaternion Rotation { get; }

        public Vector3D EarthRate { get; }

        public Vector3D Bias { get; }

        public int DurationInSeconds { get { return _metadata.DurationInSeconds; } }

        public int StartTimeInMs { get { return _metadata.StartTime; } }

        public bool OneSided { get { return _metadata.OneSided; } }

        public bool EarthRatePlausible { get; }

        public override string ToString()
        {
            var angels = Rotation.TaitBryanAngles();
            var pitch = angels.Item1;
            var roll = angels.Item2;
            var yaw = angels.Item3;

            // Prints degrees with three decimals in invariant culture, so the decimal point does
            // not depend on locale.
            return string.Format(NumberFormatInfo.InvariantInfo, "Roll={0:F3}° Pitch={1:F3}° Yaw={2:F3}°", pitch * 180.0 / Math.PI, roll * 180.0 / Math.PI, yaw * 180.0 / Math.PI);
        }
    }
}
