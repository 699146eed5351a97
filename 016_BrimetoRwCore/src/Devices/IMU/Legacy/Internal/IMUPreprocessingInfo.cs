/*
 * Carries the preprocessing results into the main stage: accepted and rejected measurement points,
 * mechanical calibration, leveling data, data frequency and reference points. The fields are
 * readonly, but the lists they hold can still change; the main processor adjusts reference point
 * gauges through this list.
 */
using System.Collections.Generic;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.IMU.Models.Measurements;

namespace Brimeto.Rw.Core.Devices.IMU.Legacy.Internal
{
    internal struct IMUPreprocessingInfo
    {
        internal readonly List<IMUPointInfo> PointsRemoved;
        internal readonly List<MeasuredImuPoint> ValidMeasurementPoints;
        internal readonly IMUCalibration MechanicalCalibration;
        internal readonly double DataFrequency;
        internal readonly List<DistantReferencePoint> ReferencePoints;
        internal readonly LevelingData[] LevelingList;

        internal IMUPreprocessingInfo(List<MeasuredImuPoint> validPois, List<IMUPointInfo> invalidPois, IMUCalibration calib, LevelingData[] levelingList, double frequency, List<DistantReferencePoint> referencePoints)
        {
            PointsRemoved = invalidPois;
            DataFrequency = frequency;
            MechanicalCalibration = calib;
            ValidMeasurementPoints = validPois;
            ReferencePoints = referencePoints;
            LevelingList = levelingList;
        }
    }
}
