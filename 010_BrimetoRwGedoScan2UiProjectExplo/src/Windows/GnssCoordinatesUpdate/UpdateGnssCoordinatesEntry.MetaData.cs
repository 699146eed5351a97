/*
 * Second half of UpdateGnssCoordinatesEntry (written for the update command): writes a matched
 * position back into the run's fix-point list, keeping the point's deviations, epochs, time,
 * satellite count and PDOP.
 */
using Brimeto.Rw.Core.Devices.IMU.Processing.WithGnss;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent.GNSS;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.GnssCoordinatesUpdate;

public sealed partial class UpdateGnssCoordinatesEntry
{
    public void StoreUpdatedPositionInMetaData(GnssMetaData metaData)
    {
        if (!IsValid)
        {
            return;
        }

        var fixPoints = metaData.GnssFixPoints;
        var m = _gnssData.Measurement;
        var updated = new GNSSStationaryPoint(
            new GpsPoint(_updatedPosition, m.DeviationHorizontal, m.DeviationVertical, m.AveragedPoints, m.Time),
            _gnssData.SatelliteCount, _gnssData.Pdop, _gnssData.Name);

        for (var i = 0; i < fixPoints.Count; i++)
        {
            if (fixPoints[i].Name == _gnssData.Name)
            {
                fixPoints[i] = updated;
            }
        }
    }
}
