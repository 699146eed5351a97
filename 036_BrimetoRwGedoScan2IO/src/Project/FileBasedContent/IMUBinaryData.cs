/*
 * Loads an IMU binary file into memory in one pass: all trolley data points, a single calibration
 * and every leveling record. It reads them through IMUBinaryReader2, using the odometer and gauge
 * sensors supplied by the caller. The constructor is private, so Load is the only way to get an
 * instance.
 */
using System.Collections.Generic;
using Brimeto.Rw.Core.Devices.IMU;
using Brimeto.Rw.Core.Devices.Trolleys.Sensors;
using Brimeto.Rw.Core.IMU.Models.Config;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.IO.IMUData;

namespace Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent
{
    public class IMUBinaryData
    {
        private IMUBinaryData(List<TrolleyIMUDataPoint> data, CalibrationData calibration, LevelingData[] levelings)
        {
            Data = data;
            Calibration = calibration;
            Levelings = levelings;
        }

        public static IMUBinaryData Load(string filename, OdometerSensor odometerSensor, GaugeSensor gaugeSensor)
        {
            using (var imuBinaryReader = new IMUBinaryReader2(filename, odometerSensor, gaugeSensor))
            {
                // Copying into a list inside the using block reads every point before the reader
                // is disposed.
                var data = new List<TrolleyIMUDataPoint>(imuBinaryReader.ReadData());

                // The calibration from CalibrationDataHp, converted with GetCalibrationData, takes
                // precedence; CalibrationData is used only when CalibrationDataHp is null.
                var calibrationData = imuBinaryReader.CalibrationDataHp?.GetCalibrationData() ?? imuBinaryReader.CalibrationData;

                var levelingDataList = new List<LevelingData>();
                // The header leveling, when present, comes first, followed by any extra leveling
                // records in reader order.
                if (imuBinaryReader.LevelingData != null)
                {
                    levelingDataList.Add(imuBinaryReader.LevelingData);
                }

                levelingDataList.AddRange(imuBinaryReader.GetExtraLevelingData());

                return new IMUBinaryData(data, calibrationData, levelingDataList.ToArray());
            }
        }

        public List<TrolleyIMUDataPoint> Data { get; }
        public CalibrationData Calibration { get; }
        public LevelingData[] Levelings { get; }
    }
}
