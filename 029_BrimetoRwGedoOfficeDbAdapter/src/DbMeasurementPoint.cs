/*
 * Pairs an IMU point info with its point id as an immutable struct. ToString falls back to the
 * bare id when ImuPoint is null, as in a default instance.
 */
using Brimeto.Rw.Core.Devices.IMU.Processing;

namespace Brimeto.Rw.GedoOffice.DbAdapter
{
    public readonly struct DbMeasurementPoint
    {
        //do not remove
        public DbMeasurementPoint(IMUPointInfo imuPoint, int id)
        {
            ImuPoint = imuPoint;
            PointId = id;
        }

        public IMUPointInfo ImuPoint { get; }
        public int PointId { get; }

        public override string ToString()
        {
            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
            return ImuPoint == null ? PointId.ToString() : $"[{PointId}] {ImuPoint.Type} '{ImuPoint.PointNo}'";
        }
    }
}
