/*
 * Holds the user's display colours for 2D profile plots and 3D analysis views as settings entries,
 * each stored as text in A,R,G,B order. Each property getter splits its entry's text on commas and
 * parses the four parts into a System.Drawing.Color. Each setter formats the colour back into the
 * same comma-separated shape and then calls NotifySettingsHaveChanged. EnumerateEntries hands
 * every entry to the base settings class, so an entry has to be both declared as a field and
 * yielded there.
 */
using System.Drawing;
using System.Globalization;
using Brimeto.Rw.Wpf.Core.UserSettings;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Settings;

/// <summary>
/// All fifteen colour properties follow one pattern and differ only in their backing entry and its
/// default, so a change to the parse or format must be repeated in every property.
/// </summary>
public class ColorSettings : BaseSettings<ColorSettings>
{
    public ColorSettings() : base(string.Empty)
    {
    }

    /// <summary>
    /// Getter and setter must agree on the A,R,G,B order, because Color.FromArgb takes alpha first
    /// and the setter writes value.A first.
    /// </summary>
    public Color Profile2DPolyLineColor
    {
        get
        {
            // With the default "255,0,0,255" the split gives ["255","0","0","255"], which becomes
            // A=255, R=0, G=0, B=255.
            var argb = _profile2DPolyLineColor.AsString().Split(",");
            // Each part is parsed as an int and cast to byte before FromArgb. Fewer than four
            // parts throws IndexOutOfRangeException, a non-numeric part throws FormatException,
            // and parts after the fourth are ignored.
            return Color.FromArgb((byte)int.Parse(argb[0]), (byte)int.Parse(argb[1]), (byte)int.Parse(argb[2]), (byte)int.Parse(argb[3]));
        }
        set
        {
            // Invariant culture keeps the digits fixed whatever the user's locale. A colour with
            // A=255, R=255, G=140, B=0 is stored as "255,255,140,0", with no spaces.
            _profile2DPolyLineColor.Set(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", value.A, value.R, value.G, value.B));
            // Called only after the entry holds the new text, so a listener that reads the
            // property gets the updated colour.
            NotifySettingsHaveChanged();
        }
    }

    /// <summary>
    /// Default is A=255, R=255, G=140, B=0; it is parsed and written exactly as in
    /// Profile2DPolyLineColor.
    /// </summary>
    public Color Profile2DClearanceColor
    {
        get
        {
            var argb = _profile2DClearanceColor.AsString().Split(",");
            return Color.FromArgb((byte)int.Parse(argb[0]), (byte)int.Parse(argb[1]), (byte)int.Parse(argb[2]), (byte)int.Parse(argb[3]));
        }
        set
        {
            _profile2DClearanceColor.Set(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", value.A, value.R, value.G, value.B));
            NotifySettingsHaveChanged();
        }
    }

    /// <summary>
    /// Default is A=255, R=0, G=128, B=0, the same value Profile2DDeactivatedPointsColor starts
    /// with.
    /// </summary>
    public Color Profile2DDimensioningColor
    {
        get
        {
            var argb = _profile2DDimensioningColor.AsString().Split(",");
            return Color.FromArgb((byte)int.Parse(argb[0]), (byte)int.Parse(argb[1]), (byte)int.Parse(argb[2]), (byte)int.Parse(argb[3]));
        }
        set
        {
            _profile2DDimensioningColor.Set(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", value.A, value.R, value.G, value.B));
            NotifySettingsHaveChanged();
        }
    }

    /// <summary>
    /// Default has all four parts at 255, as does Profile2DActivatedPointsColor.
    /// </summary>
    public Color Profile2DDimensioningTextColor
    {
        get
        {
            var argb = _profile2DDimensioningTextColor.AsString().Split(",");
            return Color.FromArgb((byte)int.Parse(argb[0]), (byte)int.Parse(argb[1]), (byte)int.Parse(argb[2]), (byte)int.Parse(argb[3]));
        }
        set
        {
            _profile2DDimensioningTextColor.Set(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", value.A, value.R, value.G, value.B));
            NotifySettingsHaveChanged();
        }
    }

    /// <summary>
    /// Default is A=255 with R, G and B all at 0.
    /// </summary>
    public Color Profile2DBackgroundColor
    {
        get
        {
            var argb = _profile2DBackgroundColor.AsString().Split(",");
            return Color.FromArgb((byte)int.Parse(argb[0]), (byte)int.Parse(argb[1]), (byte)int.Parse(argb[2]), (byte)int.Parse(argb[3]));
        }
        set
        {
            _profile2DBackgroundColor.Set(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", value.A, value.R, value.G, value.B));
            NotifySettingsHaveChanged();
        }
    }

    public Color Profile2DActivatedPointsColor
    {
        get
        {
            var argb = _profile2DActivatedPointsColor.AsString().Split(",");
            return Color.FromArgb((byte)int.Parse(argb[0]), (byte)int.Parse(argb[1]), (byte)int.Parse(argb[2]), (byte)int.Parse(argb[3]));
        }
        set
        {
            _profile2DActivatedPointsColor.Set(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", value.A, value.R, value.G, value.B));
            NotifySettingsHaveChanged();
        }
    }

    /// <summary>
    /// Default matches Profile2DDimensioningColor (A=255, R=0, G=128, B=0), so both draw alike
    /// until one of them is changed.
    /// </summary>
    public Color Profile2DDeactivatedPointsColor
    {
        get
        {
            var argb = _profile2DDeactivatedPointsColor.AsString().Split(",");
            return Color.FromArgb((byte)int.Parse(argb[0]), (byte)int.Parse(argb[1]), (byte)int.Parse(argb[2]), (byte)int.Parse(argb[3]));
        }
        set
        {
            _profile2DDeactivatedPointsColor.Set(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", value.A, value.R, value.G, value.B));
            NotifySettingsHaveChanged();
        }
    }

    /// <summary>
    /// The 3D defaults contain spaces after the commas; the getter still reads them, as traced at
    /// the field declarations.
    /// </summary>
    public Color Analysis3DBackgroundColor
    {
        get
        {
            var argb = _analysis3DBackgroundColor.AsString().Split(",");
            return Color.FromArgb((byte)int.Parse(argb[0]), (byte)int.Parse(argb[1]), (byte)int.Parse(argb[2]), (byte)int.Parse(argb[3]));
        }
        set
        {
            _analysis3DBackgroundColor.Set(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", value.A, value.R, value.G, value.B));
            NotifySettingsHaveChanged();
        }
    }

    /// <summary>
    /// The getter on the default "200, 0, 255, 255" yields A=200, R=0, G=255, B=255.
    /// </summary>
    public Color Analysis3DPrimaryTrackColor
    {
        get
        {
            var argb = _analysis3DPrimaryTrackColor.AsString().Split(",");
            return Color.FromArgb((byte)int.Parse(argb[0]), (byte)int.Parse(argb[1]), (byte)int.Parse(argb[2]), (byte)int.Parse(argb[3]));
        }
        set
        {
            _analysis3DPrimaryTrackColor.Set(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", value.A, value.R, value.G, value.B));
            NotifySettingsHaveChanged();
        }
    }

    public Color Analysis3DSecondaryTrackColor
    {
        get
        {
            var argb = _analysis3DSecondaryTrackColor.AsString().Split(",");
            return Color.FromArgb((byte)int.Parse(argb[0]), (byte)int.Parse(argb[1]), (byte)int.Parse(argb[2]), (byte)int.Parse(argb[3]));
        }
        set
        {
            _analysis3DSecondaryTrackColor.Set(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", value.A, value.R, value.G, value.B));
            NotifySettingsHaveChanged();
        }
    }

    public Color Analysis3DClearanceColor
    {
        get
        {
            var argb = _analysis3DClearanceColor.AsString().Split(",");
            return Color.FromArgb((byte)int.Parse(argb[0]), (byte)int.Parse(argb[1]), (byte)int.Parse(argb[2]), (byte)int.Parse(argb[3]));
        }
        set
        {
            _analysis3DClearanceColor.Set(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", value.A, value.R, value.G, value.B));
            NotifySettingsHaveChanged();
        }
    }

    public Color Analysis3DDynamicClearanceColor
    {
        get
        {
            var argb = _analysis3DDynamicClearanceColor.AsString().Split(",");
            return Color.FromArgb((byte)int.Parse(argb[0]), (byte)int.Parse(argb[1]), (byte)int.Parse(argb[2]), (byte)int.Parse(argb[3]));
        }
        set
        {
            _analysis3DDynamicClearanceColor.Set(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", value.A, value.R, value.G, value.B));
            NotifySettingsHaveChanged();
        }
    }

    public Color Analysis3DOverheadLineColor
    {
        get
        {
            var argb = _analysis3DOverheadLineColor.AsString().Split(",");
            return Color.FromArgb((byte)int.Parse(argb[0]), (byte)int.Parse(argb[1]), (byte)int.Parse(argb[2]), (byte)int.Parse(argb[3]));
        }
        set
        {
            _analysis3DOverheadLineColor.Set(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", value.A, value.R, value.G, value.B));
            NotifySettingsHaveChanged();
        }
    }

    public Color Analysis3DContourColor
    {
        get
        {
            var argb = _analysis3DContourColor.AsString().Split(",");
            return Color.FromArgb((byte)int.Parse(argb[0]), (byte)int.Parse(argb[1]), (byte)int.Parse(argb[2]), (byte)int.Parse(argb[3]));
        }
        set
        {
            _analysis3DContourColor.Set(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", value.A, value.R, value.G, value.B));
            NotifySettingsHaveChanged();
        }
    }

    /// <summary>
    /// Default is A=255, R=255, G=105, B=180. Once a value is written through the setter, the
    /// stored text no longer has spaces.
    /// </summary>
    public Color Analysis3DTrainCollisionColor
    {
        get
        {
            var argb = _analysis3DTrainCollisionColor.AsString().Split(",");
            return Color.FromArgb((byte)int.Parse(argb[0]), (byte)int.Parse(argb[1]), (byte)int.Parse(argb[2]), (byte)int.Parse(argb[3]));
        }
        set
        {
            _analysis3DTrainCollisionColor.Set(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", value.A, value.R, value.G, value.B));
            NotifySettingsHaveChanged();
        }
    }

    #region private fields

    /// <summary>
    /// Each entry pairs a key with a default text in A,R,G,B order; the getter parses this default
    /// until a value is set.
    /// </summary>
    private readonly SettingsEntry _profile2DPolyLineColor          = new("Profile2DPolyLineColor"         , "255,0,0,255");
    private readonly SettingsEntry _profile2DClearanceColor         = new("Profile2DClearanceColor"        , "255,255,140,0");
    private readonly SettingsEntry _profile2DDimensioningColor      = new("Profile2DDimensioningColor"     , "255,0,128,0");
    private readonly SettingsEntry _profile2DDimensioningTextColor  = new("Profile2DDimensioningTextColor" , "255,255,255,255");
    private readonly SettingsEntry _profile2DBackgroundColor        = new("Profile2DBackgroundColor"       , "255,0,0,0");
    private readonly SettingsEntry _profile2DActivatedPointsColor   = new("Profile2DActivatedPointsColor"  , "255,255,255,255");
    private readonly SettingsEntry _profile2DDeactivatedPointsColor = new("Profile2DDeactivatedPointsColor", "255,0,128,0");
    
    /// <summary>
    /// Spaces after the commas are accepted because int.Parse with its default number style allows
    /// leading and trailing white space, so " 0" parses as 0.
    /// </summary>
    private readonly SettingsEntry _analysis3DBackgroundColor        = new("Analysis3DBackgroundColor"       , "255, 0, 0, 0");
    /// <summary>
    /// This is the only default with alpha below 255: 200 out of 255 makes the colour partly
    /// transparent.
    /// </summary>
    private readonly SettingsEntry _analysis3DPrimaryTrackColor      = new("Analysis3DPrimaryTrackColor"     , "200, 0, 255, 255");
    private readonly SettingsEntry _analysis3DSecondaryTrackColor    = new("Analysis3DSecondaryTrackColor"   , "255, 255, 0, 255");
    private readonly SettingsEntry _analysis3DClearanceColor         = new("Analysis3DClearanceColor"        , "255, 255, 255, 0");
    private readonly SettingsEntry _analysis3DDynamicClearanceColor  = new("Analysis3DDynamicClearanceColor" , "255, 255, 140, 0");
    /// <summary>
    /// Overhead line and contour share the default A=255, R=0, G=0, B=255 but are stored under
    /// separate keys, so each can be changed on its own.
    /// </summary>
    private readonly SettingsEntry _analysis3DOverheadLineColor      = new("Analysis3DOverheadLineColor"     , "255, 0, 0, 255");
    private readonly SettingsEntry _analysis3DContourColor           = new("Analysis3DContourColor"          , "255, 0, 0, 255");
    private readonly SettingsEntry _analysis3DTrainCollisionColor    = new("Analysis3DTrainCollisionColor"   , "255, 255, 105, 180");
    
    #endregion

    /// <summary>
    /// Yields all fifteen entries, 2D first and then 3D. A property whose entry is left out still
    /// reads and writes its field, but that entry is absent from the sequence the base class
    /// receives.
    /// </summary>
    protected override IEnumerable<SettingsEntry> EnumerateEntries()
    {
        yield return _profile2DPolyLineColor;
        yield return _profile2DClearanceColor;
        yield return _profile2DDimensioningColor;
        yield return _profile2DDimensioningTextColor;
        yield return _profile2DBackgroundColor;
        yield return _profile2DActivatedPointsColor;
        yield return _profile2DDeactivatedPointsColor;
        
        // The 3D entries follow in the same order as their properties are declared.
        yield return _analysis3DBackgroundColor;
        yield return _analysis3DPrimaryTrackColor;
        yield return _analysis3DSecondaryTrackColor;
        yield return _analysis3DClearanceColor;
        yield return _analysis3DDynamicClearanceColor;
        yield return _analysis3DOverheadLineColor;
        yield return _analysis3DContourColor;
        yield return _analysis3DTrainCollisionColor;
    }
}
