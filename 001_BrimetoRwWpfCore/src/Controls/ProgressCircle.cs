/*
 * Draws progress as an arc on a circle of radius 10 inside a 20-by-20 box. Whenever Minimum,
 * Maximum or Value changes, the arc's end point and large-arc flag are recomputed and stored in
 * dependency properties for the control's default style to bind to. Changing ArcThickness resizes
 * the outer grid and inner offset so a thicker stroke still fits.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.Wpf.Core.Controls;

public sealed class ProgressCircle : ProgressBar
{
    public static readonly DependencyProperty ArcSegmentPointProperty;
    public static readonly DependencyProperty IsLargeArcProperty;
    public static readonly DependencyProperty ArcThicknessProperty;

    public static readonly DependencyProperty OuterGridSizeProperty;
    public static readonly DependencyProperty InnerOffsetMarginProperty;

    static ProgressCircle()
    {
        ArcSegmentPointProperty =
            DependencyProperty.Register(nameof(ArcSegmentPoint), typeof(Point), typeof(ProgressCircle), new PropertyMetadata(new Point(10, 0)));

        IsLargeArcProperty = DependencyProperty.Register(
            nameof(IsLargeArc),
            typeof(bool),
            typeof(ProgressCircle),
            new PropertyMetadata(false));

        ArcThicknessProperty =
            DependencyProperty.Register(nameof(ArcThickness), typeof(double), typeof(ProgressCircle), new PropertyMetadata(3.0D, OnArcThicknessChanged));
        OuterGridSizeProperty = DependencyProperty.Register(nameof(OuterGridSize), typeof(double), typeof(ProgressCircle), new PropertyMetadata(20+3.0D));
        InnerOffsetMarginProperty = DependencyProperty.Register(nameof(InnerOffsetMargin), typeof(Thickness), typeof(ProgressCircle), new PropertyMetadata(new Thickness(1.5D, 1.5D, 0D, 0D)));

        // Makes WPF look up the default style keyed by ProgressCircle rather than the ProgressBar
        // one, and that style is where these computed properties are used.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ProgressCircle), new FrameworkPropertyMetadata(typeof(ProgressCircle)));
    }

    /// <summary>
    /// Each of the three range overrides runs the base handling first, then recomputes the arc from
    /// the current Minimum, Maximum and Value.
    /// </summary>
    protected override void OnMinimumChanged(double oldMinimum, double newMinimum)
    {
        base.OnMinimumChanged(oldMinimum, newMinimum);
        UpdateArc();
    }

    protected override void OnMaximumChanged(double oldMaximum, double newMaximum)
    {
        base.OnMaximumChanged(oldMaximum, newMaximum);
        UpdateArc();
    }

    protected override void OnValueChanged(double oldValue, double newValue)
    {
        base.OnValueChanged(oldValue, newValue);
        UpdateArc();
    }

    /// <summary>
    /// Centres the circle at (10,10) with y growing downward, so the end point moves clockwise from
    /// 12 o'clock. For Value 25 in 0..100, progress is 0.25 and the angle is π/2 minus π/2 = 0,
    /// giving (20,10) at 3 o'clock with IsLargeArc false. At 0.75 the angle is π, giving (0,10) at
    /// 9 o'clock with IsLargeArc true.
    /// </summary>
    private void UpdateArc()
    {
        var valueProgress = (Value - Minimum) / (Maximum - Minimum);
        var valueAngle = valueProgress * 2 * Math.PI; // Convert progress to angle in radians
        valueAngle = Math.Clamp(valueAngle, 0, 6.283184307179586); // Ensure the angle stays just below 2π
        valueAngle -= Math.PI / 2; // Rotate angle to start from the top (12 o'clock position)

        // Calculate coordinates for the ArcSegment
        var x = 10 + 10 * Math.Cos(valueAngle);
        var y = 10 + 10 * Math.Sin(valueAngle);

        ArcSegmentPoint = new Point(x, y);

        // Update IsLargeArc based on whether the value angle is at least 180 degrees
        IsLargeArc = valueProgress >= 0.5;
    }


    public bool IsLargeArc
    {
        get => (bool)GetValue(IsLargeArcProperty);
        set => SetValue(IsLargeArcProperty, value);
    }

    public Point ArcSegmentPoint
    {
        get => (Point)GetValue(ArcSegmentPointProperty);
        set => SetValue(ArcSegmentPointProperty, value);
    }

    public double ArcThickness
    {
        get => (double)GetValue(ArcThicknessProperty);
        set => SetValue(ArcThicknessProperty, value);
    }

    public double OuterGridSize
    {
        get => (double)GetValue(OuterGridSizeProperty);
        set => SetValue(OuterGridSizeProperty, value);
    }

    public Thickness InnerOffsetMargin
    {
        get => (Thickness)GetValue(InnerOffsetMarginProperty);
        set => SetValue(InnerOffsetMarginProperty, value);
    }

    /// <summary>
    /// Adds the thickness plus 0.2 to the 20-unit circle and shifts the inner content by half of
    /// that. For thickness 3 this gives size 3.2, OuterGridSize 23.2 and an InnerOffsetMargin of
    /// 1.6 on the left and top. It runs only when ArcThickness changes, so the registered defaults
    /// stand until then.
    /// </summary>
    private static void OnArcThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ProgressCircle s) return;
        if (e.NewValue is not double arcThickness) return;

        var size = arcThickness + 0.2;
        var offset = size / 2;

        s.OuterGridSize = 20 + size;
        s.InnerOffsetMargin = new Thickness(offset, offset, 0, 0);
    }
}
