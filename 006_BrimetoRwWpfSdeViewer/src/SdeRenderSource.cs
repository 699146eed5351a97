/*
 * Names the data sources for rendering: scan id, cloud, cloud id and colorized inspection.
 */
namespace Brimeto.Rw.Wpf.SdeViewer;

public enum SdeRenderSource
{
    ScanId = 0,
    Cloud,
    CloudId,
    ColorizedInspection,

    // Spellings of the cloud subtraction: scans are the default source, the external clouds are
    // subtracted from them.
    Default = ScanId,
    Co2A = Cloud,
    Co2R = CloudId,
    FrxB = ColorizedInspection,
    // the 3D analysis host's name for scan models
    Scan = ScanId,
}
