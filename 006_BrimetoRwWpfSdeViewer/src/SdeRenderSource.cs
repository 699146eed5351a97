/*
 * Names the data sources for rendering: scan id, cloud, cloud id and colorized inspection.
 */
namespace Brimeto.Rw.Wpf.SdeViewer;

public enum SdeRenderSource
{
    ScanId = 0,
    Cloud,
    CloudId,
    ColorizedInspection
}
