/*
 * Bundles the measurement points, levelling runs and calibration of one measurement line for IMU
 * processing. The constructors normalize their inputs so that LevelingList is never null: a single
 * levelling becomes a one-element array and a missing one an empty array. A CalibrationDataHp is
 * converted through GetCalibrationData before it is stored.
 */
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.IMU.Models.Config;
using Brimeto.Rw.Core.IMU.Models.Measurements;

namespace Brimeto.Rw.Core.Devices.IMU.Processing
{
    public class IMUMeasurementLineInfo
    {
        public IMUMeasurementLineInfo(IList<IMUPointInfo> measurementPoints, LevelingData leveling, CalibrationData calibration)
        {
            CalibrationData = calibration;
            LevelingList = leveling == null ? new LevelingData[0] : new[] { leveling };
            Points = measurementPoints;
        }

        public IMUMeasurementLineInfo(IList<IMUPointInfo> measurementPoints, LevelingData[] leveling, CalibrationDataHp calibrationHp)
            : this(measurementPoints, leveling, GetCalibrationData(calibrationHp))
        {}

        public IMUMeasurementLineInfo(IList<IMUPointInfo> measurementPoints, LevelingData[] leveling, CalibrationData calibration)
        {
            CalibrationData = calibration;
            LevelingList = leveling ?? new LevelingData[0];
            Points = measurementPoints;
        }

        public IList<IMUPointInfo> Points { get; private set; }

        /// <summary>
        /// (Primary) Leveling. Convenience property, equivalent to LevelingList.FirstOrDefault()
        /// </summary>
        public LevelingData Leveling => LevelingList.FirstOrDefault();

        public LevelingData[] LevelingList { get; private set; }

        public CalibrationData CalibrationData { get; private set; }

        public static IMUMeasurementLineInfo ConvertMeasurementLine(MeasurementLine line)
        {
            // Each stored point is wrapped with an empty code. Levelling and calibration are
            // passed on as they are.
            return new IMUMeasurementLineInfo(line.Points.Select(p => new IMUPointInfo(p, string.Empty)).ToList(),
                line.LevelingData, line.CalibrationData);
        }

        private static CalibrationData GetCalibrationData(CalibrationDataHp calibHp)
        {
            // A null CalibrationDataHp yields null calibration rather than an exception.
            return calibHp?.GetCalibrationData();
        }
    }
}
