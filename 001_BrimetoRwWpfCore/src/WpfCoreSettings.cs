/*
 * Exposes user settings as typed properties over named SettingsEntry values that the Settings base
 * class saves to and loads from a file. Each property reads or writes its entry; enums are stored
 * as integers and cast back on read. Only one instance exists per process. Load must run once with
 * the settings file before Default is read, and the entries the base class handles are the ones
 * listed by EnumerateEntries.
 */
using System.Windows;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.UserSettings;
using Brimeto.Rw.Wpf.Core.Windows;
using Point = System.Windows.Point;

namespace Brimeto.Rw.Wpf.Core;

/// <summary>
/// Contains user specific application settings that are saved to and loaded from
/// a settings file.
/// </summary>
public class WpfCoreSettings : Settings
{
    /// <summary>
    /// Set once by Load through the Default setter and never replaced afterwards.
    /// </summary>
    private static WpfCoreSettings? _instance;
    /// <summary>
    /// Each entry pairs a stored key with its default value and type: the gauge defaults to 1.435,
    /// the cant base to 1.5 and the filter distance to 3. The enum-backed entries default to
    /// integer codes, such as 5 for the track type.
    /// </summary>
    private readonly SettingsEntry 
        _referenceGauge = new("ReferenceGauge", 1.435d),
        _cantBase = new("CantBase", 1.5d),
        _trackType = new("TrackType", 5),
        _verticalCurveType = new("VerticalCurveType", 1),
        _completeTrackSmoothMeasuredCoordinates = new("CompleteTrackSmoothMeasuredCoordinates", false),
        _completeTrackFilterMinDistanceValue = new("CompleteTrackFilterMinDistanceValue", 3d),
        _distanceUnitSystem = new("DistanceUnitSystem", 0),
        _globalStationFormat = new("GlobalStationFormat", 0),
        _cultureIetfLanguageTag = new("Culture", string.Empty),
        _trackCoordinateExportAxisReference = new("TrackCoordinateExportAxisReference", 0),
        _trackCoordinateExportPositionReference = new("TrackCoordinateExportPositionReference", 0),
        _trackCoordinateExportHeightReference = new("TrackCoordinateExportHeightReference", 0);

    /// <summary>
    /// Private, so instances come only from Load.
    /// </summary>
    private WpfCoreSettings(string filename) : base(filename)
    {
    }
    
    /// <summary>
    /// Lists every entry for the base class; a field added above but not yielded here is not passed
    /// to it.
    /// </summary>
    protected override IEnumerable<SettingsEntry> EnumerateEntries()
    {
        yield return _referenceGauge;
        yield return _cantBase;
        yield return _trackType;
        yield return _verticalCurveType;
        yield return _completeTrackSmoothMeasuredCoordinates;
        yield return _completeTrackFilterMinDistanceValue;
        yield return _distanceUnitSystem;
        yield return _globalStationFormat;
        
        yield return _cultureIetfLanguageTag;
        yield return _trackCoordinateExportAxisReference;
        yield return _trackCoordinateExportPositionReference;
        yield return _trackCoordinateExportHeightReference;
    }

    /// <summary>
    /// Defines the reference gauge (rail gauge or rail presence width).
    /// Value: custom input.
    /// </summary>
    public double ReferenceGauge
    {
        get => _referenceGauge.AsDouble();
        set => _referenceGauge.Set(value);
    }

    /// <summary>
    /// Defines the cant base (the distance between the two rail heads along the vertical rail
    /// through which the track plane is defined).
    /// Value: custom input.
    /// </summary>
    public double CantBase
    {
        get => _cantBase.AsDouble();
        set => _cantBase.Set(value);
    }
    
    /// <summary>
    /// Defines the design track type (set up mode) to be taken as initial configuration. 
    /// </summary>
    public DesignTrackType TrackType
    {
        // The stored integer is cast straight to the enum, so the default 5 reads as the
        // DesignTrackType value 5, and an unknown number gives an unnamed enum value.
        get => (DesignTrackType)_trackType.AsInt();
        set => _trackType.Set((int)value);
    }
    
    /// <summary>
    /// Defines the vertical curve type (First/ Second).
    /// </summary>
    public VerticalCurveType VerticalCurveType
    {
        // The stored integer is narrowed to byte before the enum cast, while the setter widens the
        // value back to int.
        get => (VerticalCurveType) (byte)_verticalCurveType.AsInt();
        set => _verticalCurveType.Set((int)value);
    }
    
    /// <summary>
    /// Defines the initial (and default) state of the option "Smooth Measured Coordinates"
    /// in the Complete Track dialog.
    /// </summary>
    public bool CompleteTrackSmoothMeasuredCoordinates
    {
        get => _completeTrackSmoothMeasuredCoordinates.AsBool();
        set => _completeTrackSmoothMeasuredCoordinates.Set(value);
    }

    /// <summary>
    /// The option "Filter", defined in the Complete Track process, defines length - the minimum distance 
    /// between two points we keep when using filter. For example, if the length is set to 3 m, we will also keep 
    /// a point that is 2 meters on the West and 1 meter on the North (the length between them being 
    /// approximately 2.2 meters).
    /// </summary>
    public double CompleteTrackFilterMinDistanceValue
    {
        get => _completeTrackFilterMinDistanceValue.AsDouble();
        set => _completeTrackFilterMinDistanceValue.Set(value);
    }

    /// <summary>
    /// Defines the default distance unit system.
    /// </summary>
    public DistanceUnitSystem DistanceUnitSystem
    {
        get => (DistanceUnitSystem) _distanceUnitSystem.AsInt();
        set => _distanceUnitSystem.Set((int)value);
    }
    
    public string CultureIetfLanguageTag
    {
        get => _cultureIetfLanguageTag.AsString();
        set => _cultureIetfLanguageTag.Set(value);
    }
    
    public Windows.TrackCoordinateExportOptions.TrackCoordinateExportAxisReference
        TrackCoordinateExportAxisReference
    {
        // The three export references share one pattern: an integer that defaults to 0, cast to a
        // enum of the TrackCoordinateExportOptions namespace.
        get => (Windows.TrackCoordinateExportOptions.TrackCoordinateExportAxisReference) _trackCoordinateExportAxisReference.AsInt();
        set => _trackCoordinateExportAxisReference.Set((int)value);
    }

    public Windows.TrackCoordinateExportOptions.TrackCoordinateRailReference TrackCoordinateExportPositionReference
    {
        get => (Windows.TrackCoordinateExportOptions.TrackCoordinateRailReference) _trackCoordinateExportPositionReference.AsInt();
        set => _trackCoordinateExportPositionReference.Set((int)value);
    }

    public Windows.TrackCoordinateExportOptions.TrackCoordinateRailReference TrackCoordinateExportHeightReference
    {
        get => (Windows.TrackCoordinateExportOptions.TrackCoordinateRailReference) _trackCoordinateExportHeightReference.AsInt();
        set => _trackCoordinateExportHeightReference.Set((int)value);
    }

    /// <summary>
    /// Set the global station format that is used on UI elements to display station values
    /// </summary>
    public GlobalStationFormat GlobalStationFormat
    {
        get => (GlobalStationFormat)_globalStationFormat.AsInt();
        // Stores the value first, then passes it to WeakLocalizationReferences, so station
        // displays get the new format on every set.
        set { _globalStationFormat.Set((int)value); WeakLocalizationReferences.UpdateGlobalStationFormat(value); }
    }
    
    /// <summary>
    /// Access the singleton instance of the application settings.
    /// </summary>
    public static WpfCoreSettings Default
    {
        // Reading before Load throws, so Load has to run before any property is used through
        // Default.
        get => _instance ?? throw new InvalidOperationException("Settings not loaded");
        private set
        {
            // Rejects a second assignment, so calling Load twice throws. The second instance is
            // still built from its file before the throw.
            if (_instance is not null)
                throw new InvalidOperationException("singleton");
            
            _instance = value;
        }
    }
    
    /// <summary>
    /// Load the application settings intance using a custom settings backing file
    /// </summary>
    public static void Load(string filename)
    {
        // Builds the instance, which hands the filename to the Settings base, and publishes it as
        // Default.
        Default = new WpfCoreSettings(filename);
    }
}
