/*
 * A whole-number spinner that steps a bound Value with up and down buttons or the mouse wheel and
 * also accepts typed input in a TextBox bound to Value. The buttons move one step only while Value
 * is inside Minimum and Maximum, and the wheel result is clamped to those bounds. Mouse enter and
 * leave events swap the border brush to show hover.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Brimeto.Rw.Wpf.Core.Controls;

/// <summary>
/// Interaction logic for IntegerUpDown.xaml
/// </summary>
public partial class IntegerUpDown
{
    /// <summary>
    /// Binds two-way by default, so a plain binding on Value receives the stepped number without
    /// Mode=TwoWay.
    /// </summary>
    public static readonly DependencyProperty ValueProperty
        = DependencyProperty.Register(
            "Value",
            typeof(int),
            typeof(IntegerUpDown),
            new FrameworkPropertyMetadata(DefaultValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public static readonly DependencyProperty MinimumProperty
        = DependencyProperty.Register("Minimum",
            typeof(int),
            typeof(IntegerUpDown),
            new PropertyMetadata(DefaultMinimum));

    public static readonly DependencyProperty MaximumProperty
        = DependencyProperty.Register("Maximum",
            typeof(int),
            typeof(IntegerUpDown),
            new PropertyMetadata(DefaultMaximum));

    public int Value
    {
        get => (int)this.GetValue(ValueProperty);
        set => this.SetValue(ValueProperty, value);
    }

    public int Minimum
    {
        get => (int)this.GetValue(MinimumProperty);
        set => this.SetValue(MinimumProperty, value);
    }

    public int Maximum
    {
        get => (int)this.GetValue(MaximumProperty);
        set => this.SetValue(MaximumProperty, value);
    }

    /// <summary>
    /// These constants are read by the static registrations above, which works because constants
    /// are fixed at compile time and do not depend on field order.
    /// </summary>
    private const int DefaultValue = 0;
    private const int DefaultMinimum = 0;
    private const int DefaultMaximum = int.MaxValue;

    public IntegerUpDown()
    {
        this.InitializeComponent();
        // Both events share one handler, which reads IsMouseOver instead of the event type to pick
        // the brush.
        this.MouseEnter += this.OnIsMouseDirectlyOverChanged;
        this.MouseLeave += this.OnIsMouseDirectlyOverChanged;

        this.MouseWheel += this.OnMouseWheelTurned;
    }

    private void ButtonUp_OnClick(object sender, RoutedEventArgs e)
    {
        // Steps only while below Maximum, so a value that starts in range cannot be pushed past
        // it.
        if (this.Value < this.Maximum) this.Value++;
    }

    private void ButtonDown_OnClick(object sender, RoutedEventArgs e)
    {
        if (this.Value > this.Minimum) this.Value--;
    }

    private void OnMouseWheelTurned(object sender, MouseWheelEventArgs e)
    {
        // One notch is a delta of 120, and integer division truncates, so 240 adds 2, -120
        // subtracts 1 and a partial delta of 60 adds nothing.
        long newValue = (long)this.Value + e.Delta / 120;

        if (newValue > this.Maximum)
        {
            this.Value = this.Maximum;
            return;
        }

        if (newValue < this.Minimum)
        {
            this.Value = this.Minimum;
            return;
        }

        this.Value = (int)newValue;
    }

    private void OnIsMouseDirectlyOverChanged(object sender, RoutedEventArgs e)
    {
        if (this.IsMouseOver)
        {
            // The HighlightBrush2 resource must be reachable from this control, or FindResource
            // throws, and it must be a SolidColorBrush to take effect.
            this.Border.BorderBrush = this.FindResource("HighlightBrush2") as SolidColorBrush;
        }
        else
        {
            this.Border.BorderBrush = SystemColors.ActiveBorderBrush;
        }
    }
}
