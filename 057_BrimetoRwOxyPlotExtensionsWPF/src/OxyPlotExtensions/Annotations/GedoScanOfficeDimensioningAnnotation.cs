/*
 * Dimensioning annotation of the OxyPlot extensions library (absent from the repo; written from
 * its callers): a measured distance between FirstPoint and SecondPoint, drawn as a dimension line
 * through TextPoint with the value and unit as text. DrawHorizontal / DrawVertical measure only
 * along that axis; every other direction measures the straight distance. With RotatePoints the
 * measured axis follows the track inclination (radians).
 */
using Brimeto.Rw.Core.VectorMath;
using OxyPlot;
using OxyPlot.Annotations;

namespace Brimeto.Rw.OxyPlotExtensions.Annotations;

public class GedoScanOfficeDimensioningAnnotation : Annotation
{
    public long DimensioningAnnotationID { get; set; }

    public DimensioningDirection DimensioningDirection { get; set; }

    public bool CorrectAngle { get; set; }

    public bool IsOrthogonal { get; set; }

    public DataPoint FirstPoint { get; set; }

    public DataPoint SecondPoint { get; set; }

    public DataPoint TextPoint { get; set; }

    public string EntityLayer { get; set; } = string.Empty;

    public string Unit { get; set; } = string.Empty;

    public bool RotatePoints { get; set; }

    public double Inclination { get; set; }

    public OxyColor DimensioningTextColor { get; set; } = OxyColors.Black;

    public OxyColor LineColor { get; set; } = OxyColors.Black;

    /// <summary>Rotates a point about the origin by the angle (radians, counter-clockwise).</summary>
    public static Point2D RotatePoint(Point2D point, double angle)
    {
        double cos = Math.Cos(angle), sin = Math.Sin(angle);
        return new Point2D(point.X * cos - point.Y * sin, point.X * sin + point.Y * cos);
    }

    /// <summary>Distance in data units from the point to the line between FirstPoint and SecondPoint.</summary>
    public double GetDistance(DataPoint point)
    {
        double dx = SecondPoint.X - FirstPoint.X, dy = SecondPoint.Y - FirstPoint.Y;
        double lengthSquared = dx * dx + dy * dy;
        double t = lengthSquared == 0 ? 0 : ((point.X - FirstPoint.X) * dx + (point.Y - FirstPoint.Y) * dy) / lengthSquared;
        t = Math.Max(0, Math.Min(1, t));
        double nearestX = FirstPoint.X + t * dx, nearestY = FirstPoint.Y + t * dy;
        return Math.Sqrt((point.X - nearestX) * (point.X - nearestX) + (point.Y - nearestY) * (point.Y - nearestY));
    }

    /// <summary>The measured length in data units.</summary>
    public double GetLength()
    {
        var first = new Point2D(FirstPoint.X, FirstPoint.Y);
        var second = new Point2D(SecondPoint.X, SecondPoint.Y);
        if (RotatePoints)
        {
            first = RotatePoint(first, -Inclination);
            second = RotatePoint(second, -Inclination);
        }

        return DimensioningDirection switch
        {
            DimensioningDirection.DrawHorizontal => Math.Abs(second.X - first.X),
            DimensioningDirection.DrawVertical => Math.Abs(second.Y - first.Y),
            _ => Math.Sqrt((second.X - first.X) * (second.X - first.X) + (second.Y - first.Y) * (second.Y - first.Y))
        };
    }

    public override void Render(IRenderContext rc)
    {
        base.Render(rc);

        // The dimension line ends are the measured points moved onto the line through TextPoint.
        var start = FirstPoint;
        var end = SecondPoint;
        switch (DimensioningDirection)
        {
            case DimensioningDirection.DrawHorizontal:
                start = new DataPoint(FirstPoint.X, TextPoint.Y);
                end = new DataPoint(SecondPoint.X, TextPoint.Y);
                break;
            case DimensioningDirection.DrawVertical:
                start = new DataPoint(TextPoint.X, FirstPoint.Y);
                end = new DataPoint(TextPoint.X, SecondPoint.Y);
                break;
        }

        var stroke = new[] { Transform(FirstPoint), Transform(start), Transform(end), Transform(SecondPoint) };
        rc.DrawLine(stroke, LineColor, 1, EdgeRenderingMode.Automatic);

        var text = $"{GetLength():0.#} {Unit}".Trim();
        rc.DrawText(Transform(TextPoint), text, DimensioningTextColor, ActualFont, ActualFontSize, ActualFontWeight, 0,
            HorizontalAlignment.Center, VerticalAlignment.Bottom);
    }
}
