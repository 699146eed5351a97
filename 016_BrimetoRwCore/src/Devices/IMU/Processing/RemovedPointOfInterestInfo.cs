/*
 * Immutable count of how many points of one measurement type were kept and how many were removed
 * during processing, with a short text summary.
 */
using Brimeto.Rw.Core.IMU.Models.Measurements;

namespace Brimeto.Rw.Core.Devices.IMU.Processing
{
    public readonly struct RemovedPointOfInterestInfo
    {
        public readonly MeasurementPointType TypeOfPoints;
        public readonly int RemovedPoints;
        public readonly int ValidPoints;

        public RemovedPointOfInterestInfo(MeasurementPointType type, int removedPoints, int validPoints)
        {
            TypeOfPoints = type;
            RemovedPoints = removedPoints;
            ValidPoints = validPoints;
        }

        public int PointsTotal => ValidPoints + RemovedPoints;

        public override string ToString()
        {
            var valid = ValidPoints;
            var removed = RemovedPoints;
            if (removed == 0)
            {
                return $"{TypeOfPoints}: {valid} valid";
            }

            // The removed count and the total appear only when something was removed. For example,
            // 8 valid and 2 removed prints "8 valid, 2 removed (10 total)".
            return $"{TypeOfPoints}: {valid} valid, {removed} removed ({removed + valid} total)";
        }
    }
}
