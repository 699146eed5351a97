/*
 * Axis of the OxyPlot extensions library (absent from the repo; written from its callers): the
 * horizontal axis of a map, longitude in degrees.
 */
using OxyPlot.Axes;

namespace Brimeto.Rw.OxyPlotExtensions.Axes;

public class LongitudeAxis : LinearAxis
{
    public LongitudeAxis()
    {
        StringFormat = "0.####°";
    }
}
