/*
 * A GNSS fix taken while the trolley stood still, with the id of the surveyed point and the
 * trolley time stamp [ms] that ties it to the IMU data.
 */
namespace Brimeto.Rw.Core.Devices.IMU.Processing.WithGnss
{
    public class GnssStationaryMeasurement
    {
        public GnssStationaryMeasurement(GpsPoint measurement, string pointId, int trolleyTimestampMs)
        {
            Measurement = measurement;
            PointId = pointId;
            TrolleyTimestampMs = trolleyTimestampMs;
        }

        public GpsPoint Measurement { get; }

        public string PointId { get; }

        public int TrolleyTimestampMs { get; }
    }
}
