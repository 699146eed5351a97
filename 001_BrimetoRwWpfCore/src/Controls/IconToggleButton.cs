/*
 * A toggle button that shows one of three image sources depending on whether it is checked,
 * unchecked or undecided, and exposes the picked image as CurrentImageSource for its template to
 * display. The value is refreshed on two paths: the Checked, Unchecked and Indeterminate events
 * cover changes of state, and a shared callback covers a change to any of the three image sources.
 * Together they keep CurrentImageSource matching IsChecked even when an image is assigned after
 * the state is already set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Brushes = System.Windows.Media.Brushes;

namespace Brimeto.Rw.Wpf.Core.Controls;

/// <summary>
/// IconSize defaults to 16 and is read by nothing in this class, so its effect depends on the
/// default style.
/// </summary>
public class IconToggleButton : System.Windows.Controls.Primitives.ToggleButton
{
    public static readonly DependencyProperty IconSizeProperty =
        DependencyProperty.Register("IconSize", typeof(double), typeof(IconToggleButton), new PropertyMetadata(16.0));

    public static readonly DependencyProperty CheckedImageSourceProperty =
        DependencyProperty.Register("CheckedImageSource", typeof(ImageSource), typeof(IconToggleButton),
            new FrameworkPropertyMetadata(null, PropertyChangedCallback) { BindsTwoWayByDefault = false });

    public static readonly DependencyProperty UncheckedImageSourceProperty =
        DependencyProperty.Register("UncheckedImageSource", typeof(ImageSource), typeof(IconToggleButton),
            new FrameworkPropertyMetadata(null, PropertyChangedCallback) { BindsTwoWayByDefault = false });

    public static readonly DependencyProperty IndeterminateImageSourceProperty =
        DependencyProperty.Register("IndeterminateImageSource", typeof(ImageSource), typeof(IconToggleButton),
            new FrameworkPropertyMetadata(null, PropertyChangedCallback) { BindsTwoWayByDefault = false });

    public static readonly DependencyProperty CurrentImageSourceProperty =
        DependencyProperty.Register("CurrentImageSource", typeof(ImageSource), typeof(IconToggleButton),
            new FrameworkPropertyMetadata(null) { BindsTwoWayByDefault = false });

    /// <summary>
    /// Makes WPF look up a default style keyed to IconToggleButton instead of reusing the
    /// ToggleButton style, so a style for this type must exist for the control to render its icon.
    /// </summary>
    static IconToggleButton() => FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(IconToggleButton),
        new FrameworkPropertyMetadata(typeof(IconToggleButton)));

    /// <summary>
    /// Shared by all three image source properties, because changing an image does not raise
    /// Checked or Unchecked; for example, setting CheckedImageSource while IsChecked is true shows
    /// the new image at once.
    /// </summary>
    private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        IconToggleButton iconToggleButton = (IconToggleButton)d;
        bool? isChecked = iconToggleButton.IsChecked;
        // A null IsChecked means the undecided state of a three-state button.
        if (isChecked == null) iconToggleButton.CurrentImageSource = iconToggleButton.IndeterminateImageSource;
        else if (isChecked.Value) iconToggleButton.CurrentImageSource = iconToggleButton.CheckedImageSource;
        else iconToggleButton.CurrentImageSource = iconToggleButton.UncheckedImageSource;
    }

    public double IconSize
    {
        get => (double)this.GetValue(IconSizeProperty);
        set => this.SetValue(IconSizeProperty, value);
    }

    public ImageSource CheckedImageSource
    {
        get => (ImageSource)this.GetValue(CheckedImageSourceProperty);
        set => this.SetValue(CheckedImageSourceProperty, value);
    }

    public ImageSource UncheckedImageSource
    {
        get => (ImageSource)this.GetValue(UncheckedImageSourceProperty);
        set => this.SetValue(UncheckedImageSourceProperty, value);
    }

    public ImageSource IndeterminateImageSource
    {
        get => (ImageSource)this.GetValue(IndeterminateImageSourceProperty);
        set => this.SetValue(IndeterminateImageSourceProperty, value);
    }

    public ImageSource CurrentImageSource
    {
        get => (ImageSource)this.GetValue(CurrentImageSourceProperty);
        set => this.SetValue(CurrentImageSourceProperty, value);
    }

    /// <summary>
    /// These are local values, so in WPF they take precedence over setters in the default style.
    /// </summary>
    public IconToggleButton()
    {
        this.BorderThickness = new Thickness(1);
        this.Padding = new Thickness(1);
        this.VerticalContentAlignment = VerticalAlignment.Stretch;
        this.HorizontalContentAlignment = HorizontalAlignment.Stretch;
        // Each event copies the matching image, which keeps CurrentImageSource in step when the
        // user toggles or IsChecked is set in code.
        this.Checked += (o, e) => this.CurrentImageSource = this.CheckedImageSource;
        this.Unchecked += (o, e) => this.CurrentImageSource = this.UncheckedImageSource;
        this.Indeterminate += (o, e) => this.CurrentImageSource = this.IndeterminateImageSource;
    }
}
