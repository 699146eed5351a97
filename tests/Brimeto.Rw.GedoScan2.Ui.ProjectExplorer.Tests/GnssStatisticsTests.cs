using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Devices.IMU;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.Devices.IMU.Processing.WithGnss;
using Brimeto.Rw.Core.IMU.Models.Config;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.VectorMath;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Tests;

/// <summary>
/// GNSS statistics window: the IMU trajectory of a straight 18 m run is fitted to two stationary
/// GNSS fixes as the window's standard fit calls it (its plots need the WPF localizer and are not
/// drawn here).
/// </summary>
public class GnssStatisticsTests
{
    private static readonly DateTime Start = new(2026, 1, 1, 8, 0, 0, DateTimeKind.Utc);

        private static List<TrolleyIMUDataPoint> ImuRun() =>
        Enumerable.Range(0, 2001)
            .Select(i => new TrolleyIMUDataPoint(i / 100.0, i / 100.0, i / 100.0, 1.435, 0, 0, 0))
            .ToList();

    private static IMUMeasurementLineInfo Line()
    {
        var time = DateTimeOffset.UtcNow.AddHours(-1);
        var calibration = new CalibrationData(new CalibrationDataOneSide(0, time, 0.01, 0.02, 0.0),
            new CalibrationDataOneSide(1000, time.AddSeconds(1), -0.01, -0.02, Math.PI));
        var points = new List<IMUPointInfo>
        {
            new("1", MeasurementPointType.StartPoint, 500, null, 0, 0),
            new("G1", MeasurementPointType.ReferencePoint, 1000, null, 0, 0),
            new("G2", MeasurementPointType.ReferencePoint, 19000, null, 0, 0),
            new("2", MeasurementPointType.StopPoint, 19500, null, 0, 0),
        };
        return new IMUMeasurementLineInfo(points, (LevelingData)null, calibration);
    }

    private static GpsPoint Fix(double northing, double deviation, int second) =>
        new(new Point3D(500, northing, 100), deviation, 2 * deviation, 10, Start.AddSeconds(second));

    private static IMUDataProcessor Fit(params GnssStationaryMeasurement[] fixes) =>
        GNSSOptimizedTrajectory.GetStandardTrajectory(ImuRun(), new List<IMUMeasurementLineInfo> { Line() },
            new CoordinateOffset3D(0, 0, 0), fixes.ToList(), 1.435, 1.5, _ => false);

    [Fact]
    public void FitToTwoFixesMarksThemAsReferencePointsAndGivesTheirStations()
    {
        var g1 = Fix(1000, 0.01, 1);
        var g2 = Fix(1018, 0.03, 19);
        var processor = Fit(new GnssStationaryMeasurement(g1, "G1", 1000), new GnssStationaryMeasurement(g2, "G2", 19000));

        Assert.Equal(new[] { "G1", "G2" }, processor.ReferencePoints.Select(p => p.Id).OrderBy(id => id));
        // The window's fix-point stations come from projecting each fix onto the fitted track.
        Assert.True(processor.IMUTrack.TryProject(true, g1.Position, true, out var p1));
        Assert.True(processor.IMUTrack.TryProject(true, g2.Position, true, out var p2));
        Assert.Equal(18, p2.InternalStation - p1.InternalStation, 1);
        // With no antenna offset the fix lies on the left rail, half the gauge from the centre.
        Assert.Equal(1.435 / 2, new Vector3D(p1.TrackCenter, g1.Position).Length(), 3);
    }

    [Fact]
    public void FitNeedsTwoUsedFixes()
    {
        Assert.Throws<InvalidOperationException>(() => Fit(new GnssStationaryMeasurement(Fix(1000, 0.01, 1), "G1", 1000)));
    }
}
