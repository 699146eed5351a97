/*
 * Propagates attitude message by message from an alignment's start rotation, writing roll, pitch,
 * yaw and the measured earth rate into each message.
 */
using System;
using Brimeto.Rw.Core.IMU.Models;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.IMU.AlignmentExternal
{
    // Integrates IMU measurements to transform the IMU data from body frame to nominal frame
    // It additionally compensates bias.

    public class ImuIntegrator2
    {
        readonly Vector3D _earthRateNf;
        readonly Vector3D _measuredEarthRate;
        readonly Vector3D _bias;



        public PseudoQuaternion Rotation { get; }

        Vector3D _earthRateBf;

        public ImuIntegrator2(AlignmentEx alignment)
        {
            this._earthRateNf = alignment.EarthRate;
            this.EarthRatePlausible = alignment.EarthRatePlausible;
            // The measured earth rate stays constant: the expected rate plus the alignment's bias,
            // written unchanged into every message.
            this._measuredEarthRate = alignment.EarthRate + alignment.Bias;
            // Bias is subtracted only for two-sided alignments.
            this._bias = alignment.OneSided ? Vector3D.Zero : alignment.Bias;
            this.Rotation = new PseudoQuaternion(alignment.Rotation.GetRotationMatrix());
            this._earthRateBf = Rotation.GetRotationMatrix().Transpose() * this._earthRateNf;
        }

        public bool EarthRatePlausible { get; }

        public void WriteMessage(ImuRawDataMessage message)
        {
            // Gyro values are angle increments over GyroIntegralTime, so the earth rate in sensor
            // axes and the bias are scaled by that time before removal.
            var rot = new Vector3D(message.GyroX, message.GyroY, message.GyroZ)
                      - _earthRateBf * message.GyroIntegralTime - _bias * message.GyroIntegralTime;

            this.Rotation.AddDifferentialRotation(rot);

            var tb = this.Rotation.TaitBryanAngles();
            // A negation is needed for som reason
            var roll = -tb.Item1;
            var pitch = -tb.Item2;
            var yaw = tb.Item3;

            message.Roll = roll;
            message.Pitch = pitch;
            // Heading becomes pi minus yaw, raised by 2 pi if negative, e.g. yaw 4 gives -0.86 and
            // then 5.42.
            yaw = Math.PI - yaw;
            if (yaw < 0) yaw += 2 * Math.PI;
            message.Yaw = yaw;

            message.EarthRateE = _measuredEarthRate.X;
            message.EarthRateN = _measuredEarthRate.Y;
            message.EarthRateD = _measuredEarthRate.Z;

            // Earth rate is re-expressed in the new sensor axes for the next message, so messages
            // are expected in time order.
            _earthRateBf = this.Rotation.GetRotationMatrix().Transpose() * this._earthRateNf;
        }

    }
}
