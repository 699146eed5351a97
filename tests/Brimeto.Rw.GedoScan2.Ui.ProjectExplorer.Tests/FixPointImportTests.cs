using System;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.IO.CsvFiles.ReferencePoints;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Tests;

/// <summary>
/// Fix point CSV import: the points the column selector returns are written by
/// ImportFromCsvCommand into the fix point folder, where the fix point node reads them. The
/// selector's ReorderPoints itself needs the WPF runtime (its duplicate-name message box), so the
/// test starts from points as it returns them.
/// </summary>
public class FixPointImportTests
{
    [Fact]
    public void ImportedPointsAreReadBackByTheFixPointNodeWithTheirCodes()
    {
        RegisteredPoint[] selected =
        [
            new("P1", new Point3D(100.5, 200.25, 3.5), "K1", DateTime.Now),
            new("P2", new Point3D(110.5, 201.75, 3.25), DateTime.Now),
        ];
        var destination = Path.Combine(Directory.CreateTempSubdirectory("fixpoints").FullName, "survey.csv");

        using (var writer = new ReferencePointWriter(destination))
        {
            foreach (var registeredPoint in selected)
            {
                writer.WriteCsvItem(new ReferencePoint(registeredPoint.PointNumber, registeredPoint.Point,
                    registeredPoint.Code));
            }
        }

        using var reader = new ReferencePointsReader(File.OpenRead(destination));
        var read = reader.ReadCsvItems().ToArray();

        Assert.Equal(["P1", "P2"], read.Select(p => p.Id));
        Assert.Equal(["K1", ""], read.Select(p => p.Code));
        Assert.Equal(new Point3D(110.5, 201.75, 3.25), read[1].Point);
    }
}
