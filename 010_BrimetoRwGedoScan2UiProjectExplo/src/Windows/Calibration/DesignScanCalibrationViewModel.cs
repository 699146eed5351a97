/*
 * Provides sample data for the calibration window's design view: three fixed reference spheres and
 * three measurements built from them. The static constructor builds everything once, and every
 * designer instance shares it. Only the first measurement gets picked locations, on its second and
 * third points, with its second point marked as picking, so it shows two matches.
 */
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Calibration;

/// <summary>
///     Framework design
/// </summary>
public class DesignScanCalibrationViewModel : ScanCalibrationViewModel
{
    private static readonly Brimeto.Rw.IO.CsvFiles.ReferencePoints.ReferencePoint[] DesignRefPoints;
    private static readonly ScanCalibrationMeasurementViewModel[] DesignMeasurements;

    static DesignScanCalibrationViewModel()
    {
        DesignRefPoints = new Brimeto.Rw.IO.CsvFiles.ReferencePoints.ReferencePoint[]
        {
            new("Kugel Stativ", new Point3D(2005.0681, 2009.4815, 200.1963)),
            new("Kugel Wand unten", new Point3D(2009.2987, 2004.9798, 199.8576)),
            new("Kugel Wand oben", new Point3D(2009.2926, 2004.9798, 201.0580))
        };

        // A null measurement is accepted only because the measurement constructor returns early in
        // design mode; outside the designer it throws ArgumentNullException.
        DesignMeasurements =
        [
            new ScanCalibrationMeasurementViewModel(null, 0, DesignRefPoints),
            new ScanCalibrationMeasurementViewModel(null, 0, DesignRefPoints),
            new ScanCalibrationMeasurementViewModel(null, 0, DesignRefPoints)
        ];

        // Indexes follow DesignRefPoints order, because the design-mode path does not sort points
        // by track distance.
        DesignMeasurements[0].ReferencePoints[1].MeasuredLocation = new Point3D(2009.2987, 2004.9798, 199.8576);
        DesignMeasurements[0].ReferencePoints[1].IsPickingActive = true;
        DesignMeasurements[0].ReferencePoints[2].MeasuredLocation = new Point3D(2009.2928, 2004.9793, 201.057);
    }

    public DesignScanCalibrationViewModel() : base(DesignMeasurements, null)
        => SelectedMeasurement = DesignMeasurements[0];
}
