/*
 * Describes one recorded measurement line: its points, its odometer and gauge sensors, its
 * chainage and its recording time. The constructor throws on a missing name, missing points or
 * missing sensors. Problems with the line's shape only clear IsValid and set IsZeroLengthLine, so
 * callers must check those flags themselves. ToMeasurementLine pulls the recorded data, leveling
 * data and calibration from a binary reader and combines them with the points' IMU infos into an
 * IMUMeasurementLineInfo.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Devices.IMU;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.Devices.Trolleys.Sensors;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.IO.IMUData;

namespace Brimeto.Rw.GedoOffice.DbAdapter
{
    public sealed class DbMeasurementLine : IEquatable<DbMeasurementLine>
    {
        //do not remove
        internal DbMeasurementLine(
            string measurementName,
            int id,
            DateTimeOffset dateTime,
            double chainage,
            Direction chainageDirection,
            DbMeasurementPoint[] points,
            OdometerSensor odometerSensor,
            GaugeSensor gaugeSensor)
        {
            // IsValid starts true, and each check below can only clear it, so a line that fails
            // several checks still just ends up false.
            IsValid = true;

            if (string.IsNullOrWhiteSpace(measurementName))
            {
                throw new ArgumentException("measurement name is null or empty");
            }
            if (points == null || points.Length == 0)
            {
                throw new ArgumentException("points null or empty");
            }
            if (odometerSensor == null)
            {
                throw new ArgumentNullException(nameof(odometerSensor));
            }
            if (gaugeSensor == null)
            {
                throw new ArgumentNullException(nameof(gaugeSensor));
            }
            // This check comes before the first and last points are read, so the Type and
            // OdometerRaw accesses below never meet a null ImuPoint.
            if (points.Any(a => a.ImuPoint == null))
            {
                throw new ArgumentException("null points not allowed");
            }
            var totalPointCount = points.Length;
            var firstPoint = points[0];
            var lastPoint = points[totalPointCount - 1];
            if (firstPoint.ImuPoint.Type != MeasurementPointType.MilestoneOdoAndDepth)
            {
                IsValid = false;
            }
            // A last point of type MilestoneOdoAndDepth or EndpointOdoAndDepth passes this check.
            // Any other type makes the line invalid.
            if (lastPoint.ImuPoint.Type != MeasurementPointType.EndpointOdoAndDepth && lastPoint.ImuPoint.Type != MeasurementPointType.MilestoneOdoAndDepth)
            {
                IsValid = false;
            }

            // Equal raw odometer readings at both ends mean the line covers no distance. A
            // one-point line always lands here, because its first and last points are the same
            // element.
            if (firstPoint.ImuPoint.OdometerRaw == lastPoint.ImuPoint.OdometerRaw)
            {
                IsValid = false;
                IsZeroLengthLine = true;
            }

            MeasurementName = measurementName;
            Id = id;
            // ToLocalTime keeps the same instant and changes only the offset. ToString prints the
            // time in that local offset.
            DateTime = dateTime.ToLocalTime();
            Chainage = chainage;
            ChainageDirection = chainageDirection;
            Points = points;
            OdometerSensor = odometerSensor;
            GaugeSensor = gaugeSensor;
        }

        public string MeasurementName { get; }
        public int Id { get; }
        public DateTimeOffset DateTime { get; }
        public double Chainage { get; }
        public Direction ChainageDirection { get; }
        public DbMeasurementPoint[] Points { get; }
        public OdometerSensor OdometerSensor { get; }
        public GaugeSensor GaugeSensor { get; }
        public bool IsValid { get; }
        public bool IsZeroLengthLine { get; }

        /// <summary>
        /// Same as the overload below, but with no raw-message callback.
        /// </summary>
        public IMUMeasurementLineInfo ToMeasurementLine(IMUBinaryReader2 reader, out List<TrolleyIMUDataPoint> data)
        {
            return ToMeasurementLine(reader, null, out data);
        }

        public IMUMeasurementLineInfo ToMeasurementLine(IMUBinaryReader2 reader, Action<Core.IMU.Models.ImuRawDataMessage> rawMsgCallback, out List<TrolleyIMUDataPoint> data)
        {
            if (reader == null)
            {
                throw new ArgumentNullException();
            }
            // All data is read into a list before returning. When a callback is given, the
            // ReadData overload that takes it is used instead.
            data = rawMsgCallback == null ? reader.ReadData().ToList() : reader.ReadData(rawMsgCallback).ToList();
            // The reader's main LevelingData, if present, goes first, followed by any extra
            // leveling data in the order the reader gives it.
            var levelings = new List<LevelingData>();
            if (reader.LevelingData != null)
            {
                levelings.Add(reader.LevelingData);
            }
            levelings.AddRange(reader.GetExtraLevelingData());
            var pointInfos = Points.Select(p => p.ImuPoint).ToList();
            // CalibrationDataHp is used whenever it is non-null. CalibrationData is used only as
            // the fallback.
            return reader.CalibrationDataHp != null
                ? new IMUMeasurementLineInfo(pointInfos, levelings.ToArray(), reader.CalibrationDataHp)
                : new IMUMeasurementLineInfo(pointInfos, levelings.ToArray(), reader.CalibrationData);
        }

        #region IEquatable
        public bool Equals(DbMeasurementLine other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Lines match on ordinal name and Id alone. Points, sensors and time are ignored.
            return string.Equals(MeasurementName, other.MeasurementName) && Id == other.Id;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DbMeasurementLine);
        }

        /// <summary>
        /// MeasurementName is never null after construction, so it needs no null check here.
        /// </summary>
        public override int GetHashCode()
        {
            // ReSharper disable ArrangeRedundantParentheses
            return (MeasurementName.GetHashCode() * 397) ^ Id;
            // ReSharper restore ArrangeRedundantParentheses
        }
        #endregion

        public override string ToString()
        {
            // The constructor guarantees at least one point with a non-null ImuPoint, so both
            // indexes always exist.
            var startPoint = Points[0].ImuPoint.PointNo;
            var endPoint = Points[Points.Length - 1].ImuPoint.PointNo;
            return string.Format(NumberFormatInfo.InvariantInfo,
                "Line /{0}/{1}/ with {2} points from '{3}' to '{4}' on {5:yyyy-MM-dd HH:mm}",
                MeasurementName, Id, Points.Length, startPoint, endPoint, DateTime);
        }
    }
}
