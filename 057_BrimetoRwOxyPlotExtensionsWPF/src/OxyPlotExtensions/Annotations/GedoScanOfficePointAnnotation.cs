/*
 * Point annotation of the OxyPlot extensions library (absent from the repo; written from its
 * callers): an editing handle of a polyline, linked to its neighbouring handles; a middle handle
 * sits between two vertices.
 */
using OxyPlot;
using OxyPlot.Annotations;

namespace Brimeto.Rw.OxyPlotExtensions.Annotations;

public class GedoScanOfficePointAnnotation : PointAnnotation
{
    public GedoScanOfficePolyLineAnnotation? GedoScanOfficePolyLineAnnotation { get; set; }

    /// <summary>Name of the layer the point belongs to (a map tool's registered points or photos).</summary>
    public string EntityLayer { get; set; } = string.Empty;

    public bool IsMiddlePoint { get; set; }

    public GedoScanOfficePointAnnotation? PreviousPointAnnotation { get; set; }

    public GedoScanOfficePointAnnotation? NextPointAnnotation { get; set; }

    /// <summary>Distance (data units) from the handle to the point.</summary>
    public double GetDistance(DataPoint point)
    {
        return GedoScanOfficePolyLineAnnotation.Distance(new DataPoint(X, Y), point);
    }
}
