/*
 * Draws a "+" button in a circle at Position, with a dashed line from it to the same Y on the
 * opposite side, as a hint where a new interval can be added. Render stores the button's screen
 * centre, and both the focus test and the hit test measure against that stored centre. Their
 * answers therefore reflect the last render. Disable hides the button by making Position
 * undefined.
 */
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Wpf;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;

namespace Brimeto.Rw.OxyPlotExtensions.WPF.Plots.HeightPositionReferenceEditor.CustomAnnotations;

internal class AddIntervalHintAnnotation : ShapeAnnotation
{
    private readonly double[] _dashArray;
    private ScreenPoint _screenPosition;

    public AddIntervalHintAnnotation()
    {
        // Marker size in screen pixels, and also the hit radius used by the focus test and the hit
        // test.
        Size = 10;
        Fill = System.Windows.SystemColors.ControlBrush.ToOxyColor();
        Stroke = BrimetoColors.ColorBrimetoSteelGray;
        StrokeThickness = 3;
        // Dash pattern resolved once, because Render needs it as an array on every draw.
        _dashArray = LineStyleHelper.GetDashArray(LineStyle.Dash);
    }

    public double Size { get; }

    public DataPoint Position { get; set; }


    public bool IsFocused
    {
        get;
        set;
    }

    public void Disable()
    {
        Position = DataPoint.Undefined;
    }

    /// <summary>
    /// A pointer closer than Size (10 px) to the last rendered centre counts as focused.
    /// </summary>
    public void UpdateFocusOnMouseMove(OxyMouseEventArgs args)
    {
        IsFocused = _screenPosition.DistanceTo(args.Position) < Size;
    }

    protected override HitTestResult HitTestOverride(HitTestArguments args)
    {
        return _screenPosition.DistanceTo(args.Point) < Size
            ? new HitTestResult(this, _screenPosition)
            : null;
    }

    public override void Render(IRenderContext rc)
    {
        var chainage = Position;
        if (!chainage.IsDefined())
        {
            // An undefined centre makes later distance tests fail, so a hidden hint can't be hit.
            _screenPosition = ScreenPoint.Undefined;
        }
        else
        {
            var center = _screenPosition = this.Transform(chainage);
            var oppositePoint = TransformToOppositeSide(chainage);
            // The dashed line is drawn first, so the circle and the plus drawn afterwards cover
            // its start.
            rc.DrawLine([center, oppositePoint], Stroke, StrokeThickness, EdgeRenderingMode, _dashArray, LineJoin.Round);
            rc.DrawMarker(center, MarkerType.Circle, null, Size, Fill, Stroke, 1, EdgeRenderingMode);
            // The plus is 60% of the circle size, using the full stroke thickness, while the
            // circle outline uses thickness 1.
            rc.DrawMarker(center, MarkerType.Plus, null, Size * 0.6, Fill, Stroke, StrokeThickness, EdgeRenderingMode);
        }
    }

    /// <summary>
    /// X encodes the side: ValueToSide maps X to a side, Opposite flips it, and SideToValue maps it
    /// back to an X. Y is kept, so the line stays horizontal.
    /// </summary>
    private ScreenPoint TransformToOppositeSide(DataPoint p)
    {
        var value = HeightPositionReferencesEditorPlot.SideToValue(HeightPositionReferencesEditorPlot.ValueToSide(p.X).Opposite());
        return this.Transform(value, p.Y);
    }
}
