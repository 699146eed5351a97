using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.RefPoints;
using Brimeto.Rw.IO.CsvFiles.GedoRecJobFiles;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Tests;

/// <summary>
/// Reference points of the calibration import (W2, third tab): a total station observation of a
/// prism whose heights the user edits.
/// </summary>
public class CalibrationRefPointTests
{
    [Fact]
    public void EditingThePrismHeightToItsOwnValueKeepsTheReferencePoint()
    {
        var setup = new TotalStationSetup("TS1", "", new Point3D(100, 200, 50), 1, 0, 1.6,
            TotalStationResectionType.Standard, TotalStationScaleType.Fixed, true);
        var prism = TotalStationPoint.CalculatePrismPoint(setup, 0.3, 1.5, 12.0, 0);
        var row = new CalibrationRefPointViewModel(new TotalStationPoint("S1", "", prism, setup, 12.0, 0.3, 1.5, 0, 0.25));
        var before = row.RefPoint;

        row.PrismTargetHeight = row.PrismTargetHeight;

        Assert.True(new Vector3D(before, row.RefPoint).Length() < 1e-9);
        Assert.Equal(prism.Z - 0.25, row.RefPoint.Z, 9);
    }
}
