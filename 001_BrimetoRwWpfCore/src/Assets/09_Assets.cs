/*
 * Holds the rail-track illustrations and the shared resource dictionary. The dictionary is loaded
 * from its XAML once, on first access under a lock, and then reused by every caller. The
 * edge-vs-head illustration colours exactly one of its two parts, InnerEdge or RailHead, with the
 * highlight brush and the other with a hidden brush, based on ReferencePointReference. The
 * constructor applies the default value and a change callback applies later ones.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Brimeto.Rw.Wpf.Core.Assets;

/// <summary>
///     TrackCoordinate axis illustration.
/// </summary>
public partial class TrackCoordinateCenterAxisIllustration : UserControl
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="TrackCoordinateCenterAxisIllustration" /> class.
    /// </summary>
    public TrackCoordinateCenterAxisIllustration()
    {
        InitializeComponent();
    }
}

/// <summary>
///     Shared resources.
/// </summary>
public static class Resources
{
    /// <summary>
    /// Relative pack path resolved by Application.LoadComponent; the cast below fails if the root
    /// of that file is not a ResourceDictionary.
    /// </summary>
    private const string PackString = "/Brimeto.Rw.Wpf.Core;component/Assets/Resources.xaml";

    private static readonly object Lock = new();
    private static ResourceDictionary? _sharedDictionary;

    /// <summary>
    ///     Gets the instance of shared resource dictionary.
    /// </summary>
    public static ResourceDictionary? SharedDictionary
    {
        get
        {
            // The null test outside the lock keeps later reads lock-free, and the ??= inside it
            // means only the first thread to enter loads the file.
            if (_sharedDictionary is null)
            {
                lock (Lock)
                {
                    _sharedDictionary ??=
                        (ResourceDictionary)Application.LoadComponent(new Uri(PackString, UriKind.Relative));
                }
            }

            return _sharedDictionary;
        }
    }
}

/// <summary>
///     Illustration of track coordinate edge vs head
/// </summary>
#pragma warning disable CA1001
public partial class TrackCoordinateEdgeVsHeadIllustration : UserControl
{
#region Static Fields
    private static readonly Color DefaultHighlightColor = Color.FromRgb(0x01, 0x9a, 0xeb);
    /// <summary>
    /// Given to whichever part is not the selected reference point.
    /// </summary>
    private static readonly Brush HiddenBrush = new SolidColorBrush();

    /// <summary>
    ///     Highlight brush DP.
    /// </summary>
    public static readonly DependencyProperty HighlightBrushProperty =
        DependencyProperty.Register(
            nameof(HighlightBrush),
            typeof(Brush),
            typeof(TrackCoordinateEdgeVsHeadIllustration),
            new PropertyMetadata(new SolidColorBrush(DefaultHighlightColor)));

    /// <summary>
    ///     Reference point DP.
    /// </summary>
    public static readonly DependencyProperty ReferencePointReferenceProperty =
        DependencyProperty.Register(
            nameof(ReferencePointReference),
            typeof(Brimeto.Rw.Wpf.Core.Windows.TrackCoordinateExportOptions.TrackCoordinateRailReference),
            typeof(TrackCoordinateEdgeVsHeadIllustration),
            new PropertyMetadata(Windows.TrackCoordinateExportOptions.TrackCoordinateRailReference.InnerEdge, OnReferencePointOptionChanged));
#pragma warning restore CA1001
#endregion

#region Constructors and Destructors
    /// <summary>
    ///     Initializes a new instance of the <see cref="TrackCoordinateEdgeVsHeadIllustration" /> class.
    /// </summary>
    public TrackCoordinateEdgeVsHeadIllustration()
    {
        InitializeComponent();

        // The change callback does not run for the default InnerEdge, so the initial highlighting
        // is applied here. A later different value, such as one set in XAML, goes through
        // OnReferencePointOptionChanged, while an explicit InnerEdge leaves this result in place.
        switch (ReferencePointReference)
        {
            case Windows.TrackCoordinateExportOptions.TrackCoordinateRailReference.InnerEdge:
                InnerEdge.Brush = HighlightBrush;
                RailHead.Brush = HiddenBrush;

                break;
            case Windows.TrackCoordinateExportOptions.TrackCoordinateRailReference.MidOfRailHead:
                InnerEdge.Brush = HiddenBrush;
                RailHead.Brush = HighlightBrush;

                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
#endregion

#region Public Properties
    /// <summary>
    ///     Gets or sets the highlight color.
    /// </summary>
    public Brush HighlightBrush
    {
        // The brush is copied to a part only when the reference point is applied, in the
        // constructor or on change; this property has no callback of its own.
        get => (Brush)GetValue(HighlightBrushProperty);
        set => SetValue(HighlightBrushProperty, value);
    }

    /// <summary>
    ///     Gets or sets the reference point reference.
    /// </summary>
    public Brimeto.Rw.Wpf.Core.Windows.TrackCoordinateExportOptions.TrackCoordinateRailReference ReferencePointReference
    {
        get => (Windows.TrackCoordinateExportOptions.TrackCoordinateRailReference)GetValue(ReferencePointReferenceProperty);
        set => SetValue(ReferencePointReferenceProperty, value);
    }
#endregion

#region Methods
    /// <summary>
    ///     Reference point option changed.
    /// </summary>
    /// <param name="d">d</param>
    /// <param name="e">e</param>
    private static void OnReferencePointOptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Any enum value outside the two known cases, e.g. an integer cast to the enum, throws
        // ArgumentOutOfRangeException before either part is recoloured.
        var illustration = (TrackCoordinateEdgeVsHeadIllustration)d;
        var refPoint = (Windows.TrackCoordinateExportOptions.TrackCoordinateRailReference)e.NewValue;

        switch (refPoint)
        {
            case Windows.TrackCoordinateExportOptions.TrackCoordinateRailReference.InnerEdge:
                illustration.InnerEdge.Brush = illustration.HighlightBrush;
                illustration.RailHead.Brush = HiddenBrush;

                break;
            case Windows.TrackCoordinateExportOptions.TrackCoordinateRailReference.MidOfRailHead:
                illustration.InnerEdge.Brush = HiddenBrush;
                illustration.RailHead.Brush = illustration.HighlightBrush;

                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(e), refPoint, null);
        }
    }
#endregion
}
