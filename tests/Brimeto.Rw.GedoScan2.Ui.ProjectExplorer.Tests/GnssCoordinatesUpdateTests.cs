/*
 * Pairs a stored GNSS stationary point with the new coordinates that have the same name and
 * reports the old position minus the new one, or no match.
 */
using System;
using System.Collections.Generic;
using Brimeto.Rw.Core.Devices.IMU.Processing.WithGnss;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent.GNSS;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.GnssCoordinatesUpdate;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Tests;

/// <summary>
/// Updating GNSS fix point coordinates: stored points are paired with new ones by name.
/// </summary>
public class GnssCoordinatesUpdateTests
{
    private static readonly GNSSStationaryPoint Stored =
        new(new GpsPoint(new Point3D(100, 200, 50), 0, 0, 1, default(DateTime)), 8, 1.2, "P1");

    [Fact]
    public void MatchedPointGivesOldMinusNew()
    {
        var entry = UpdateGnssCoordinatesEntry.Create(Stored, new Dictionary<string, Point3D> { ["P1"] = new Point3D(99.98, 200.01, 50) });

        Assert.True(entry.IsValid);
        // 100 − 99.98 = 0.02 and 200 − 200.01 = −0.01, so each delta is the old coordinate minus
        // the new one.
        Assert.Equal(0.02, entry.DeltaX, 6);
        Assert.Equal(-0.01, entry.DeltaY, 6);
    }

    [Fact]
    public void PointWithoutMatchIsNotValid()
    {
        // Only P2 is given, so the stored point P1 has no partner.
        var entry = UpdateGnssCoordinatesEntry.Create(Stored, new Dictionary<string, Point3D> { ["P2"] = new Point3D(1, 2, 3) });

        Assert.False(entry.IsValid);
        Assert.Equal("'P1' without match!", entry.ToString());
    }
}
