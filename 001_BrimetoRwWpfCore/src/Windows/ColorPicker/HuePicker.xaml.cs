/*
 * Vertical hue slider. Moving the adorner sets Hue to its vertical fraction times 360. Each Hue
 * change moves the adorner and paints it that hue at full saturation and value, so bound and
 * dragged values stay in step.
 */
using System.Windows;
using System.Windows.Input;

namespace Brimeto.Rw.Wpf.Core.Windows.ColorPicker;

internal partial class HuePicker : SliderPicker
{
    public static readonly DependencyProperty HueProperty =
        DependencyProperty.Register(
            "Hue",
            typeof(float),
            typeof(HuePicker),
            new PropertyMetadata(
                0f,
                OnHueChanged));

    public HuePicker()
    {
        InitializeComponent();
    }

    public float Hue
    {
        get => (float)GetValue(HueProperty);
        set => SetValue(HueProperty, value);
    }

    private static void OnHueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
        var picker = (HuePicker)o;

        picker.UpdateAdorner((float)e.NewValue);
    }

    private void UpdateAdorner(float hue)
    {
        var verticalPercent = hue / 360f;
        var position = Mouse.GetPosition(this);
        // Hue 0 and 360 are both red. If hue 0 arrives while the pointer is at the bottom edge,
        // the adorner stays at the bottom instead of jumping to the top.
        if (verticalPercent <= 0 && ActualHeight - position.Y < 1)
        {
            verticalPercent = 1;
        }

        AdornerVerticalPercent = verticalPercent;
        AdornerColor = HsvColorHelper.FromHsv(hue, 1, 1);
    }

    protected override void OnAdornerPositionChanged(double verticalPercent)
    {
        var newHue = (float)(verticalPercent * 360);

        Hue = newHue;
    }
}
