/*
 * A user control that shows an icon next to a caption. Each dependency property here is read by
 * the XAML through bindings on the element named Root, so a change to Text, Icon, IconSize or
 * Orientation shows up in the layout with no code in this class.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using HorizontalAlignment = System.Windows.HorizontalAlignment;

namespace Brimeto.Rw.Wpf.Core.Controls;

/// <summary>
/// Interaction logic for IconWithText.xaml
/// </summary>
public partial class IconWithText
{
    #region Constructor

    /// <summary>
    /// sets up the ui for the IconWithText component
    /// </summary>
    public IconWithText()
    {
        // Builds the StackPanel, Image and TextBlock from the XAML, which connects their bindings
        // to the properties below.
        this.InitializeComponent();
    }
    #endregion Constructor

    #region Dependency Properties
    /// <summary>
    /// The default is a visible placeholder, so a control whose Text is never set still displays a
    /// caption.
    /// </summary>
    public static readonly DependencyProperty TextProperty
        = DependencyProperty.Register(
            "Text",
            typeof(string),
            typeof(IconWithText),
            new PropertyMetadata("<TextProperty>"));

    public string Text
    {
        get => (string)this.GetValue(TextProperty);
        set => this.SetValue(TextProperty, value);
    }

    public static readonly DependencyProperty IconProperty
        = DependencyProperty.Register(
            "Icon",
            typeof(ImageSource),
            typeof(IconWithText),
            new PropertyMetadata(null));

    public ImageSource Icon
    {
        get => (ImageSource)this.GetValue(IconProperty);
        set => this.SetValue(IconProperty, value);
    }

    /// <summary>
    /// A single size is bound to both the image width and height, so the icon is always square, 24
    /// by 24 unless set otherwise.
    /// </summary>
    public static readonly DependencyProperty IconSizeProperty
        = DependencyProperty.Register(
            "IconSize",
            typeof(double),
            typeof(IconWithText),
            new PropertyMetadata(24D));

    public double IconSize
    {
        get => (double)this.GetValue(IconSizeProperty);
        set => this.SetValue(IconSizeProperty, value);
    }

    /// <summary>
    /// Horizontal places the icon left of the caption, and Vertical stacks the icon above it.
    /// </summary>
    public static readonly DependencyProperty OrientationProperty
        = DependencyProperty.Register(
            "Orientation",
            typeof(Orientation),
            typeof(IconWithText),
            new PropertyMetadata(Orientation.Horizontal));

    public Orientation Orientation
    {
        get => (Orientation)this.GetValue(OrientationProperty);
        set => this.SetValue(OrientationProperty, value);
    }
    #endregion Dependency Properties
}
