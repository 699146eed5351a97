/*
 * Polyline annotation of the OxyPlot extensions library (absent from the repo; written from its
 * callers): an OxyPlot polyline with the layer it belongs to, an edit flag and the database id of
 * the stored polyline, plus the distance from a data point to the line.
 */
using OxyPlot;
using OxyPlot.Annotations;

namespace Brimeto.Rw.OxyPlotExtensions.Annotations;

public class GedoScanOfficePolyLineAnnotation : PolylineAnnotation
{
    public string EntityLayer { get; set; } = string.Empty;

    public bool IsEditable { get; set; }

    public long PolyLineAnnotationID { get; set; }

    /// <summary>Smallest distance (data units) from the point to any segment of the line.</summary>
    public double GetDistance(DataPoint point)
    {
        if (Points.Count == 0)
        {
            return double.MaxValue;
        }

        if (Points.Count == 1)
        {
            return Distance(point, Points[0]);
        }

        double min = double.MaxValue;
        for (int i = 0; i + 1 < Points.Count; i++)
        {
            min = Math.Min(min, DistanceToSegment(point, Points[i], Points[i + 1]));
        }

        return min;
    }

    internal static double Distance(DataPoint a, DataPoint b)
    {
        double dx = a.X - b.X, dy = a.Y - b.Y;
        return Math.Sqrt(dx * dx + dy * dy);
    }

    internal static double DistanceToSegment(DataPoint p, DataPoint a, DataPoint b)
    {
        double dx = b.X - a.X, dy = b.Y - a.Y;
        double lengthSquared = dx * dx + dy * dy;
        if (lengthSquared == 0)
        {
            return Distance(p, a);
        }

        double t = Math.Clamp(((p.X - a.X) * dx + (p.Y - a.Y) * dy) / lengthSquared, 0, 1);
        return Distance(p, new DataPoint(a.X + t * dx, a.Y + t * dy));
    }
}
