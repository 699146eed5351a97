/*
 * Draws a transparent, clickable text label centred on Position that shows the left or right
 * caption, depending on which side Position.X falls on. Render computes the button rectangle in
 * screen space and keeps it, and Contains and the hit test use that rectangle. Their results
 * therefore reflect the last render. Focus switches to a larger font and an opaque text colour.
 * Disable hides the button and clears its tracker hit and focus.
 */
using System;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Wpf;
using Brimeto.Rw.Core;

namespace Brimeto.Rw.OxyPlotExtensions.WPF.Plots.HeightPositionReferenceEditor.CustomAnnotations;

internal class FlipReferenceButtonAnnotation : ShapeAnnotation
{
    private readonly string _leftText;
    private readonly string _rightText;
    private OxyRect _screenRectangle;

    public OxySize Size { get; set; } = OxySize.Empty;

    public DataPoint Position { get; set; } = DataPoint.Undefined;

    public FlipReferenceButtonAnnotation(string leftText, string rightText)
    {
        _leftText = leftText ?? throw new ArgumentNullException(nameof(leftText));
        _rightText = rightText ?? throw new ArgumentNullException(nameof(rightText));

        Fill = OxyColors.Transparent;
        FillFocused = OxyColors.Transparent;
        Stroke = OxyColors.Transparent;
        TextColorFocused = BrimetoColors.ColorBrimetoSteelGray;
        // The normal text colour is the focused colour with alpha 200 of 255, so it brightens when
        // the button gains focus.
        TextColor = OxyColor.FromAColor(200, TextColorFocused);
        StrokeThickness = 1;
        Layer = AnnotationLayer.AboveSeries;
        // Clipping is off so the button can be drawn outside the plot area, such as over the axis
        // region.
        ClipByXAxis = false;
        ClipByYAxis = false;
    }

    public TrackerHitResult TrackerHit
    {
        get;
        set;
    }

    public bool IsFocused
    {
        get; set;
    }

    public OxyColor FillFocused
    {
        get; set;
    }

    public OxyColor TextColorFocused
    {
        get; set;
    }

    public void Disable()
    {
        Position = DataPoint.Undefined;
        TrackerHit = null;
        IsFocused = false;
    }

    public bool Contains(ScreenPoint screenPoint)
    {
        return _screenRectangle.Contains(screenPoint);
    }

    protected override HitTestResult HitTestOverride(HitTestArguments args)
    {
        return !Contains(args.Point)
            ? null
            : new HitTestResult(this, args.Point);
    }

    public override void Render(IRenderContext rc)
    {
        // The base shape is rendered first and the button is then drawn over it.
        base.Render(rc);
        var chainage = Position;
        if (!chainage.IsDefined())
        {
            // Resets the rectangle so clicks no longer match the position from a previous render.
            _screenRectangle = default;
            return;
        }

        var screenPosition = this.Transform(Position);
        var size = Size;
        var verticalShift = 1; // Additionally shift a little so that it doesn't "stick out" at the bottom and doesn't overdraw the axis title

        // The rectangle is centred on the point and then moved down by verticalShift. Example: a
        // 40×20 size at (100, 50) gives the corner (80, 41) and the rectangle 80..120 × 41..61.
        var anchorPoint = new ScreenPoint(screenPosition.X - 0.5 * size.Width, screenPosition.Y - 0.5 * size.Height + verticalShift);
        _screenRectangle = new OxyRect(anchorPoint, size);

        var fill = IsFocused ? FillFocused : Fill;
        rc.DrawRectangle(_screenRectangle, fill, Stroke, StrokeThickness, this.EdgeRenderingMode.GetActual(EdgeRenderingMode.PreferSharpness));

        // Any side other than Left or Right falls back to the annotation's own Text.
        var text = HeightPositionReferencesEditorPlot.ValueToSide(chainage.X) switch
        {
            Side.Left => _leftText,
            Side.Right => _rightText,
            _ => Text
        };
        if (string.IsNullOrEmpty(text))
        {
            // With no text only the rectangle is drawn, so the button stays hittable but shows
            // nothing.
            return;
        }

        var textColor = IsFocused ? TextColorFocused : TextColor;
        // A focused button uses 1.33 times the font size, rounded. Example: 12 becomes 15.96,
        // which rounds to 16.
        var fontSize = Math.Round(IsFocused ? ActualFontSize * 1.33 : ActualFontSize);
        GetActualTextAlignment(out var horizontalAlignment, out var verticalAlignment);

        // The unshifted centre is the default text position, so the text stays centred even though
        // the rectangle moves down by one pixel.
        rc.DrawText(
            GetActualTextPosition(() => screenPosition),
            text,
            textColor,
            ActualFont,
            fontSize,
            ActualFontWeight,
            TextRotation,
            horizontalAlignment,
            verticalAlignment);
    }
}
