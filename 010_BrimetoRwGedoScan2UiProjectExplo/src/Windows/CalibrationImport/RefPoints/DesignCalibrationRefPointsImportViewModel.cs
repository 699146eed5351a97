/*
 * Design-time subclass that fills the import list with four synthetic total station points, so the
 * view shows sample rows in a designer.
 */
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.IO.CsvFiles.GedoRecJobFiles;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.RefPoints;

public class DesignCalibrationRefPointsImportViewModel : CalibrationRefPointsImportViewModel
{
    public DesignCalibrationRefPointsImportViewModel()
        : base(owner: null)
    {
        string[] ptNos = ["S1", "S2", "S3", "S4567"];
        // A fixed seed yields the same sample points on every designer load.
        var rnd = new Random(42);

        AddOrReplace(ptNos.Select(ptno => Generate(rnd, ptno, "code")));
    }

    private static TotalStationPoint Generate(Random rnd, string ptno, string? code = null)
    {
        // alpha azim in [0, 2Pi]
        var azim = rnd.NextDouble() * 2 * Math.PI;
        // zenith in [0, Pi]
        var zen = rnd.NextDouble() * Math.PI;
        // distance in [0m, 50m]
        var dist = rnd.NextDouble() * 50;

        // Every sample is measured from one station at a default-constructed point with fixed
        // instrument height, so samples differ only by the random angles and distance.
        var tsSetup = new TotalStationSetup(
            ptNo: "1000",
            code: string.Empty,
            point: new(),
            scale: 1.0,
            orientation: 0.0,
            instrumentHeight: 1.0,
            resectionType: TotalStationResectionType.Unknown,
            scaleType: TotalStationScaleType.Ppm,
            isElevationComputed: true);

        // this is not the sphere center!
        var prismPoint = TotalStationPoint.CalculatePrismPoint(tsSetup, azim, zen, dist, prismConstant: -0.034);
        return new(ptno, code ?? "foo", prismPoint, tsSetup, dist, azim, zen, prismConstant: -0.034, targetHeight: 0.0);
    }
}
