/*
 * Renders a Wagon as a side-view vector drawing into one DrawingGroup that callers display. The
 * group's children are rebuilt whenever the DataContext or one of the three bool drawing options
 * changes. UpdateAllDrawings does all the work: it clears the group, then adds the body outline,
 * wheels, bogie frames, dotted connection hints and optional dimension labels, in an order that
 * sets their stacking. Coordinates are in the wagon's length units with y growing downward, the
 * roof at 0, wheel centres at YBogies and wheel bottoms at YBogies plus WheelRadius.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.Wpf.Core.Controls;

/// <summary>
/// Interaction logic for WagonView.xaml
/// </summary>
public partial class WagonView : UserControl
{
    /// <summary>
    /// Distance display style, read once from UnitsManager at construction and not read again by
    /// this instance.
    /// </summary>
    private readonly UnitDisplayStyle _displayStyle;
    private const double DefaultPenThickness = 0.1;
    private const double BogiePenThickness = 0.2;
    private const double YWagonRoofTop = 0.0;
    private const double WheelRadius = 0.35;
    private const double YBogies = 3.4499999999999997;
    private const double YBogieDim = YBogies - 1.0;
    private const double YBogiePin = YBogies - 0.5;
    private const double YWagonFloorHi = YBogies - 0.25;
    private const double YWagonFloorLo = YBogies;
    private const double ClippingMin = YWagonRoofTop;
    private const double ClippingMax = YBogies + WheelRadius;
    /// <summary>
    /// Used both as the font size and as the baseline depth of the length label below the roof.
    /// </summary>
    private const double TextSize = 0.8;

    public WagonView()
    {
        InitializeComponent();

        // The group is created once, and afterwards only its Children and ClipGeometry change, so
        // anything bound to DrawingGroup keeps the same object across redraws.
        DrawingGroup = new DrawingGroup();
        DataContextChanged += OnDataContextChanged;

        _displayStyle = UnitsManager
            .GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.Distance);
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // A DataContext that is not a Wagon gives null, which leaves the drawing empty.
        UpdateAllDrawings(e.NewValue as Wagon);
    }

    /// <summary>
    /// Change callback of the three option properties; it redraws only when the DataContext is
    /// already a Wagon, because without one there is nothing to draw.
    /// </summary>
    private static void OnPropertyChangeRedraw(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not WagonView v) return;
        if (v.DataContext is not Wagon w) return;
        v.UpdateAllDrawings(w);
    }

    /// <summary>
    /// Stacking depends on insertion order: Insert(0, ...) puts wheels and connection hints behind
    /// the yellow body, while Add puts bogie frames and labels on top, so the body hides the upper
    /// half of each wheel.
    /// </summary>
    private void UpdateAllDrawings(Wagon w)
    {
        var drawings = DrawingGroup.Children;
        drawings.Clear();
        // Clearing before the null check means a removed or non-Wagon DataContext leaves an empty
        // group instead of the previous wagon.
        if (w is null) return;

        if (ClipAtWagonBounds)
        {
            // Rect takes x, y, width and height; the area starts half a pen width left of and
            // above the origin, reaches half a pen width past the front end at x = Length and
            // extends down to the wheel bottom at ClippingMax.
            var clipArea = new Rect(-DefaultPenThickness/2, ClippingMin-DefaultPenThickness / 2, w.Length + DefaultPenThickness, ClippingMax + DefaultPenThickness / 2);
            DrawingGroup.ClipGeometry = new RectangleGeometry(clipArea);
        }
        else
        {
            // The group is reused, so the clip must be removed explicitly, or one from an earlier
            // redraw would stay.
            DrawingGroup.ClipGeometry = null;
        }

        drawings.Add(CreateWagonDrawing(w, BrushYellow, PenSteel));

        if (w.RearBogie is not null)
        {
            // The rear bogie centre is measured from the rear end at x = 0.
            double x = w.RearOffset;
            drawings.Insert(0, CreateWheelsDrawing(w.RearBogie, x, BrushSteel));
            drawings.Add(CreateBogieDrawing(w.RearBogie, x, PenBlue));

            if (w.RearIsSharedJacobsBogie && DrawPotentialConnections)
            {
                // For a shared bogie the hint spans from the rear end outward to minus the rear
                // axle offset, e.g. an axle offset of 1.2 gives the range 0 to -1.2.
                double a = -w.RearBogie.RearAxleOffset;
                drawings.Insert(0, CreateConnectionDrawing(0, a, true, PenSteelDotted));
            }
        }
        else if (DrawPotentialConnections)
        {
            // Without a rear bogie, a fixed range of one unit behind the wagon is passed, with
            // false instead of true.
            drawings.Insert(0, CreateConnectionDrawing(0, -1, false, PenSteelDotted));
        }

        if (w.FrontBogie is not null)
        {
            // The front bogie centre is measured from the front end, e.g. length 20 and offset 2.5
            // put it at 17.5.
            double x = w.Length - w.FrontOffset;
            drawings.Insert(0, CreateWheelsDrawing(w.FrontBogie, x, BrushSteel));
            drawings.Add(CreateBogieDrawing(w.FrontBogie, x, PenBlue));

            if (w.FrontIsSharedJacobsBogie && DrawPotentialConnections)
            {
                double a = w.Length;
                // Mirrors the rear hint: from the front end outward by the front axle offset.
                double b = w.Length + w.FrontBogie.FrontAxleOffset;
                drawings.Insert(0, CreateConnectionDrawing(a, b, true, PenSteelDotted));
            }
        }
        else if (DrawPotentialConnections)
        {
            double a = w.Length;
            double b = w.Length + 1;
            drawings.Insert(0, CreateConnectionDrawing(a, b, false, PenSteelDotted));
        }

        if (DrawText)
        {
            AddTextDrawings(w, drawings);
        }
    }

    /// <summary>
    /// Builds one closed polygon for the body. It starts at the top-left corner, runs down the rear
    /// end, along the underside from rear to front and up the front end, and the closing edge forms
    /// the roof. Over each bogie the underside rises from YWagonFloorLo to YWagonFloorHi between
    /// the axles, with a slope one wheel radius wide on each side that forms the wheel arch.
    /// </summary>
    private static GeometryDrawing CreateWagonDrawing(Wagon w, Brush fill, Pen pen)
    {
        var start = new Point(0.0, 0.0);
        
        var segments = new List<PathSegment>();
        if (w.RearBogie is null)
        {
            segments.Add(new LineSegment(new Point(0.0, YWagonFloorLo), isStroked: true));
        }
        else
        {
            Bogie b = w.RearBogie;

            // This is the x of the rear axle. Example: RearOffset 2 and RearAxleOffset 1 give 1,
            // and since 1 - 0.35 > 0 the points run (0, 3.45), (0.65, 3.45), (1, 3.2). When the
            // slope would start at or before x = 0, the rear end instead drops straight to the
            // raised floor.
            double off = w.RearOffset - b.RearAxleOffset;
            if (off - WheelRadius <= 0)
            {
                segments.Add(new LineSegment(new Point(0.0, YWagonFloorHi), isStroked: true));
            }
            else
            {
                segments.Add(new LineSegment(new Point(0.0, YWagonFloorLo), isStroked: true));
                segments.Add(new LineSegment(new Point(off - WheelRadius, YWagonFloorLo), isStroked: true));
                segments.Add(new LineSegment(new Point(off, YWagonFloorHi), isStroked: true));
            }
            // This is the x of the bogie's front axle; the arch slopes back down within one wheel
            // radius beyond it.
            off = w.RearOffset + b.FrontAxleOffset;
            segments.Add(new LineSegment(new Point(off, YWagonFloorHi), isStroked: true));
            segments.Add(new LineSegment(new Point(off + WheelRadius, YWagonFloorLo), isStroked: true));
        }

        if (w.FrontBogie is not null)
        {
            Bogie b = w.FrontBogie;
            double off = w.Length - w.FrontOffset - b.RearAxleOffset;
            segments.Add(new LineSegment(new Point(off - WheelRadius, YWagonFloorLo), isStroked: true));
            segments.Add(new LineSegment(new Point(off, YWagonFloorHi), isStroked: true));

            off = w.Length - w.FrontOffset + b.FrontAxleOffset;
            // Mirrors the rear case: when the arch would reach the front end, the underside stays
            // raised up to x = Length.
            if (off + WheelRadius >= w.Length)
            {
                segments.Add(new LineSegment(new Point(w.Length, YWagonFloorHi), isStroked: true));
            }
            else
            {
                segments.Add(new LineSegment(new Point(off, YWagonFloorHi), isStroked: true));
                segments.Add(new LineSegment(new Point(off + WheelRadius, YWagonFloorLo), isStroked: true));
                segments.Add(new LineSegment(new Point(w.Length, YWagonFloorLo), isStroked: true));
            }
        }
        else
        {
            segments.Add(new LineSegment(new Point(w.Length, YWagonFloorLo), isStroked: true));
        }

        segments.Add(new LineSegment(new Point(w.Length, YWagonRoofTop), isStroked: true));

        var figure = new PathFigure(start, segments, closed: true);
        var path = new PathGeometry(new[] { figure });
        return new GeometryDrawing(fill, pen, path);
    }

    /// <summary>
    /// Draws both wheels of a bogie as filled circles with no outline, centred at YBogies on the
    /// axles, which sit RearAxleOffset behind and FrontAxleOffset ahead of the bogie centre x.
    /// </summary>
    private static GeometryDrawing CreateWheelsDrawing(Bogie b, double x, Brush fill)
    {
        var leftWheel = new EllipseGeometry(new Point(x - b.RearAxleOffset, YBogies), WheelRadius, WheelRadius);
        Geometry rightWheel = new EllipseGeometry(new Point(x + b.FrontAxleOffset, YBogies), WheelRadius, WheelRadius);
        // CombinedGeometry defaults to Union, so the two circles become one geometry.
        Geometry wheels = new CombinedGeometry(leftWheel, rightWheel);
        return new GeometryDrawing(fill, null, wheels);
    }

    /// <summary>
    /// Adds the total length label centred near the roof. For each bogie that is not a shared
    /// Jacobs bogie, it also adds a dimension line from the nearest end to the bogie centre, with
    /// the offset as a label.
    /// </summary>
    private void AddTextDrawings(Wagon w, DrawingCollection drawings)
    {
        var typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
        // Labels are built from glyph runs, which need a GlyphTypeface; if the control's font
        // cannot supply one, no labels are drawn.
        if (!typeface.TryGetGlyphTypeface(out GlyphTypeface glyphTypeface))
        {
            return;
        }

        string text = FormatWithUnit(w.Length);
        var pos = new Point(w.Length / 2, TextSize);
        var align = TextAlignment.Center;
        drawings.Add(CreateTextDrawing(glyphTypeface, text, pos, align, TextSize, BrushBlue));

        if (w.RearBogie is not null && !w.RearIsSharedJacobsBogie)
        {
            text = FormatWithUnit(w.RearOffset);
            // Right-aligned, so the label ends one and a half pen widths left of the rear bogie
            // centre and sits slightly above the dimension line.
            pos = new Point(w.RearOffset - DefaultPenThickness*1.5, YBogieDim - (DefaultPenThickness * 1.5));
            align = TextAlignment.Right;
            drawings.Add(CreateTextDrawing(glyphTypeface, text, pos, align, TextSize, BrushSteel));

            var a = new Point(0.0, YBogieDim);
            var b = new Point(w.RearOffset, YBogieDim);
            drawings.Add(CreateDimensionDrawing(a, b));
        }

        if (w.FrontBogie is not null && !w.FrontIsSharedJacobsBogie)
        {
            text = FormatWithUnit(w.FrontOffset);
            // Left-aligned, so the label starts just right of the front bogie centre.
            pos = new Point(w.Length - w.FrontOffset + DefaultPenThickness * 1.5, YBogieDim - (DefaultPenThickness * 1.5));
            align = TextAlignment.Left;
            drawings.Add(CreateTextDrawing(glyphTypeface, text, pos, align, TextSize, BrushSteel));

            // Drawn from the front end toward the bogie, so the tick lands on the bogie centre.
            var a = new Point(w.Length, YBogieDim);
            var b = new Point(w.Length - w.FrontOffset, YBogieDim);
            drawings.Add(CreateDimensionDrawing(a, b));
        }
    }

    /// <summary>
    /// Draws a line from a to dim with a vertical tick only at dim. The middle segment is unstroked
    /// and just moves to the top of the tick, e.g. dim (2, 2.45) gives a tick from y 2.2 to 2.7.
    /// </summary>
    private static GeometryDrawing CreateDimensionDrawing(Point a, Point dim)
    {
        const double l = 0.25;
        var dashHeader = new PathSegment[]
        {
            new LineSegment(dim, isStroked: true),
            new LineSegment(new Point(dim.X, dim.Y-l), false),
            new LineSegment(new Point(dim.X, dim.Y+l), isStroked: true),
        };

        var figure = new PathFigure(a, dashHeader, false);
        return new GeometryDrawing(null, PenSteelThin, new PathGeometry(new[] { figure }));
    }

    /// <summary>
    /// Lays out one line of text as a GlyphRun, with baseline as its left, centre or right anchor.
    /// Advance widths come in em units, so they are multiplied by fontSize to get drawing units.
    /// </summary>
    private Drawing CreateTextDrawing(GlyphTypeface glyphTypeface, string text, Point baseline,
        TextAlignment alignment, double fontSize, Brush textColor)
    {
        XmlLanguage xmlLanguage = Language;

        int textLength = text.Length;

        var glyphIndices = new ushort[textLength];
        var advanceWidths = new double[textLength];
        var characters = new char[textLength];

        for (var i = 0; i < textLength; i++)
        {
            char c = text[i];
            // The map is a dictionary, so a character the font has no entry for makes this lookup
            // throw.
            ushort glyphIndex = glyphTypeface.CharacterToGlyphMap[c];
            glyphIndices[i] = glyphIndex;
            advanceWidths[i] = glyphTypeface.AdvanceWidths[glyphIndex] * fontSize;
            characters[i] = c;
        }

        // The origin is the left end of the baseline, e.g. a total advance of 2.4 moves it 1.2
        // left of the anchor for Center and 2.4 left for Right. Justify and any other value throw.
        Point origin = alignment switch
        {
            TextAlignment.Left => baseline,
            TextAlignment.Center => new Point(baseline.X - advanceWidths.Sum() / 2, baseline.Y),
            TextAlignment.Right => new Point(baseline.X - advanceWidths.Sum(), baseline.Y),
            _ => throw new System.NotSupportedException($"{alignment}"),
        };

        // Arguments in order: bidi level 0, not sideways, the em size, pixels per dip 1.0, glyph
        // indices, origin, advances, no glyph offsets, the characters, no device font, no cluster
        // map, no caret stops, and the control's language.
        var glyphRun = new GlyphRun(glyphTypeface,
            0,
            false,
            fontSize,
            1.0f,
            glyphIndices,
            origin,
            advanceWidths,
            null,
            characters,
            null,
            null,
            null,
            xmlLanguage);

        return new GlyphRunDrawing(textColor, glyphRun);
    }

    private static readonly Brush BrushBlue = new SolidColorBrush(Color.FromRgb(0x0, 0x43, 0x7b));
    private static readonly Brush BrushSteel = new SolidColorBrush(Color.FromRgb(0x47, 0x46, 0x55));
    private static readonly Brush BrushYellow = new SolidColorBrush(Color.FromRgb(0xff, 0xbe, 0x00));

    /// <summary>
    /// All pens use round caps and joins. PenSteel outlines the body, PenSteelDotted the connection
    /// hints, PenSteelThin the dimension lines at half thickness and PenBlue the bogie frames at
    /// double thickness.
    /// </summary>
    private static readonly Pen PenSteel = new (BrushSteel, DefaultPenThickness)
    {
        StartLineCap = PenLineCap.Round,
        EndLineCap = PenLineCap.Round,
        LineJoin = PenLineJoin.Round,
        DashCap = PenLineCap.Round,
    };

    private static readonly Pen PenSteelDotted = new(BrushSteel, DefaultPenThickness)
    {
        StartLineCap = PenLineCap.Round,
        EndLineCap = PenLineCap.Round,
        LineJoin = PenLineJoin.Round,
        DashCap = PenLineCap.Round,
        DashStyle = DashStyles.Dot
    };

    private static readonly Pen PenSteelThin = new(BrushSteel, DefaultPenThickness / 2.0)
    {
        StartLineCap = PenLineCap.Round,
        EndLineCap = PenLineCap.Round,
        LineJoin = PenLineJoin.Round,
        DashCap = PenLineCap.Round,
    };

    private static readonly Pen PenBlue = new(BrushBlue, BogiePenThickness)
    {
        StartLineCap = PenLineCap.Round,
        EndLineCap = PenLineCap.Round,
        LineJoin = PenLineJoin.Round,
        DashCap = PenLineCap.Round,
    };


    /// <summary>
    /// This property has no change callback, so a group set from outside stays empty until the next
    /// DataContext or option change fills it.
    /// </summary>
    public static readonly DependencyProperty DrawingGroupProperty = DependencyProperty.Register(nameof(DrawingGroup), typeof(DrawingGroup), typeof(WagonView), new PropertyMetadata(null));
    /// <summary>
    /// The three bool options default to false, and a change to any of them triggers a full redraw.
    /// </summary>
    public static readonly DependencyProperty DrawPotentialConnectionsProperty = DependencyProperty.Register(nameof(DrawPotentialConnections), typeof(bool), typeof(WagonView), new PropertyMetadata(false, OnPropertyChangeRedraw));
    public static readonly DependencyProperty DrawTextProperty = DependencyProperty.Register(nameof(DrawText), typeof(bool), typeof(WagonView), new PropertyMetadata(false, OnPropertyChangeRedraw));
    public static readonly DependencyProperty ClipAtWagonBoundsProperty = DependencyProperty.Register(nameof(ClipAtWagonBounds), typeof(bool), typeof(WagonView), new PropertyMetadata(false, OnPropertyChangeRedraw));

    public DrawingGroup DrawingGroup
    {
        get => (DrawingGroup)GetValue(DrawingGroupProperty);
        set => SetValue(DrawingGroupProperty, value);
    }

    public bool DrawPotentialConnections
    {
        get => (bool)GetValue(DrawPotentialConnectionsProperty);
        set => SetValue(DrawPotentialConnectionsProperty, value);
    }

    public bool DrawText
    {
        get => (bool)GetValue(DrawTextProperty);
        set => SetValue(DrawTextProperty, value);
    }

    public bool ClipAtWagonBounds
    {
        get => (bool)GetValue(ClipAtWagonBoundsProperty);
        set => SetValue(ClipAtWagonBoundsProperty, value);
    }
}
