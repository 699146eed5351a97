/*
 * Averages raw IMU messages recorded while the sensor stands still and hands the means to
 * AlignmentEx. AlignmentDataCollector sums per-message rates for one side and produces a one-sided
 * alignment. AlignmentDataCollector2Sided owns two such collectors plus a list of messages
 * recorded during the turn between the sides, and combines them into a two-sided alignment.
 * Callers feed side one, the turn and side two through separate methods, and the two-sided result
 * needs each side to reach its required count.
 */
using System;
using Brimeto.Rw.Core.IMU.Models;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.IMU.AlignmentExternal
{
    public class AlignmentDataCollector
    {
        private readonly float _deviceFrequency;
        private readonly int _requiredMessages;
        /// <summary>
        /// Latitude goes straight into Math.Cos and Math.Sin for the earth-rate vector, so it is in
        /// radians.
        /// </summary>
        internal readonly double Latitude;
        /// <summary>
        /// Holds running sums, not means; GetAlignment divides them by MsgCount.
        /// </summary>
        internal Vector3D Acceleration;

        internal Vector3D Rotation;

        internal int StartTime;

        public AlignmentDataCollector(int deviceFrequency, int durationInSeconds, double latitude)
        {
            if (deviceFrequency < 1) throw new ArgumentOutOfRangeException(nameof(deviceFrequency));
            if (durationInSeconds < 1) throw new ArgumentOutOfRangeException(nameof(durationInSeconds));

            this.Latitude = latitude;
            _deviceFrequency = deviceFrequency;
            _requiredMessages = deviceFrequency * durationInSeconds;
        }

        public float DeviceFrequency => _deviceFrequency;

        public int RequiredMessages => _requiredMessages;

        public int MsgCount { get; private set; }

        // Returns remaining time in s
        public float AddData(ImuRawDataMessage msg)
        {
            if (MsgCount == 0)
                this.StartTime = msg.TimestampMs;
            // Raw values are increments over their integral time, so dividing turns them into
            // rates before summing. Accelerometer and gyro have separate integral times.
            double tInt = msg.AccelerometerIntegralTime;
            this.Acceleration += new Vector3D(msg.AccelerationX / tInt, msg.AccelerationY / tInt, msg.AccelerationZ / tInt);
            tInt = msg.GyroIntegralTime;
            this.Rotation += new Vector3D(msg.GyroX / tInt, msg.GyroY / tInt, msg.GyroZ / tInt);
            ++MsgCount;
            // Remaining seconds: at 200 Hz for 10 s RequiredMessages is 2000, so after 500
            // messages this gives 1500 / 200 = 7.5. The value turns negative once more than the
            // required count arrives.
            return (RequiredMessages - MsgCount) / DeviceFrequency;
        }

        public void Reset()
        {
            // StartTime is not cleared here; the next AddData overwrites it because MsgCount is
            // then zero.
            MsgCount = 0;
            this.Acceleration = new Vector3D(0, 0, 0);
            this.Rotation = new Vector3D(0, 0, 0);
        }

        public AlignmentEx GetAlignment()
        {
            var acc = this.Acceleration / MsgCount;
            var rot = this.Rotation / MsgCount;
            // Duration is the collected time truncated to whole seconds, e.g. 2050 messages at 200
            // Hz gives 10.
            var meta = new AlignmentMetaData((int)(MsgCount / DeviceFrequency), this.StartTime, Latitude, true);
            return AlignmentEx.GetAlignmentOneSided(acc, rot, meta);
        }
    }

    public class AlignmentDataCollector2Sided
    {
        private readonly AlignmentDataCollector _side1Collector;
        private readonly AlignmentDataCollector _side2Collector;

        /// <summary>
        /// Messages from the turn between the sides are kept whole because they are integrated
        /// later rather than averaged.
        /// </summary>
        private readonly System.Collections.Generic.List<ImuRawDataMessage> _intermediateData;

        public int MsgCount => _side1Collector.MsgCount + _side2Collector.MsgCount;

        public int MsgCountSide1 => _side1Collector.MsgCount;

        public int MsgCountSide2 => _side2Collector.MsgCount;

        public int RequiredMessagesSide1 => _side1Collector.RequiredMessages;

        public int RequiredMessagesSide2 => _side2Collector.RequiredMessages;

        public int RequiredMessages => _side1Collector.RequiredMessages + _side2Collector.RequiredMessages;

        public AlignmentDataCollector2Sided(int deviceFrequency, int durationInSeconds, double latitude)
        {
            _side1Collector = new AlignmentDataCollector(deviceFrequency, durationInSeconds, latitude);
            _side2Collector = new AlignmentDataCollector(deviceFrequency, durationInSeconds, latitude);
            _intermediateData = new System.Collections.Generic.List<ImuRawDataMessage>();
        }

        public void AddSide1(ImuRawDataMessage message)
        {
            _side1Collector.AddData(message);
        }

        public void AddMiddle(ImuRawDataMessage message)
        {
            _intermediateData.Add(message);
        }

        public void AddSide2(ImuRawDataMessage message)
        {
            _side2Collector.AddData(message);
        }

        public AlignmentEx GetAlignment()
        {
            if (RequiredMessagesSide1 > MsgCountSide1) throw new InvalidOperationException("cannot create alignment to few messages on side 1");
            if (RequiredMessagesSide2 > MsgCountSide2) throw new InvalidOperationException("cannot create alignment to few messages on side 2");

            var Acceleration = _side1Collector.Acceleration / _side1Collector.MsgCount;
            var Rotation = _side1Collector.Rotation / _side1Collector.MsgCount;

            var Acceleration2 = _side2Collector.Acceleration / _side2Collector.MsgCount;
            var Rotation2 = _side2Collector.Rotation / _side2Collector.MsgCount;

            // Duration counts both sides' messages but not the turn, and the start time comes from
            // side one.
            var meta = new AlignmentMetaData((int)((_side1Collector.MsgCount + _side2Collector.MsgCount) / _side1Collector.DeviceFrequency), this._side1Collector.StartTime, _side1Collector.Latitude, false);
            return AlignmentEx.GetAlignment2Sided2(Acceleration, Rotation, Acceleration2, Rotation2, _intermediateData, meta);

        }


    }

}
