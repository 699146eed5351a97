/*
 * Swaps in a ScanRenderContext on the same canvas after the template is applied, letting
 * ScanSectionSeries draw its bitmap directly.
 */
using OxyPlot.Wpf;

namespace Brimeto.Rw.OxyPlotExtensions.WPF.PointCloud;

public class ScanSectionPlot : PlotView
{
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        UpgradeRenderContext();
    }

    private void UpgradeRenderContext()
    {
        if (renderContext is ScanRenderContext)
            return;

        renderContext = new ScanRenderContext(Canvas);
    }
}
