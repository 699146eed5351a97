/*
 * Axis of the OxyPlot extensions library (absent from the repo; written from its callers): the
 * vertical axis of a map, latitude in degrees.
 */
using OxyPlot.Axes;

namespace Brimeto.Rw.OxyPlotExtensions.Axes;

public class LatitudeAxis : LinearAxis
{
    public LatitudeAxis()
    {
        StringFormat = "0.####°";
    }
}
