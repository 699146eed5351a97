/*
 * Stores which optional tools the toolbar shows, with one boolean settings entry per tool. Each
 * property reads its entry with AsBool and writes it with Set. Every entry starts as true, so all
 * tools are shown until a value is changed. EnumerateEntries hands the entries to the base
 * settings class in the order the properties are declared.
 */
using Brimeto.Rw.Wpf.Core.UserSettings;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Settings;

/// <summary>
/// All nineteen flags follow one pattern. Adding a tool needs a new property, a backing field with
/// its key and default, and a matching line in EnumerateEntries.
/// </summary>
public class ToolBarSettings : BaseSettings<ToolBarSettings>
{
    public ToolBarSettings() : base(string.Empty)
    {
    }

    /// <summary>
    /// The getter reads the entry through AsBool. The setter stores the value with Set and, unlike
    /// the ColorSettings setters, calls NotifySettingsHaveChanged nowhere in this class.
    /// </summary>
    public bool ShowChainageLineTool
    {
        get => _showChainageLineTool.AsBool();
        // Setting true or false writes straight to the entry, with no comparison against the
        // current value.
        set => _showChainageLineTool.Set(value);
    }
    
    /// <summary>
    /// Same pattern as ShowChainageLineTool: AsBool on read, Set on write, and a default of true.
    /// </summary>
    public bool ShowCollisionTool
    {
        get => _showCollisionTool.AsBool();
        set => _showCollisionTool.Set(value);
    }
    
    public bool ShowTrainCollisionTestTool
    {
        get => _showTrainCollisionTestTool.AsBool();
        set => _showTrainCollisionTestTool.Set(value);
    }
    
    public bool ShowRegisteredPointsTool
    {
        get => _showRegisteredPointsTool.AsBool();
        set => _showRegisteredPointsTool.Set(value);
    }
    
    public bool ShowTrackDetailsTool
    {
        get => _showTrackDetailsTool.AsBool();
        set => _showTrackDetailsTool.Set(value);
    }
    
    public bool ShowProfileCreationTool
    {
        get => _showProfileCreationTool.AsBool();
        set => _showProfileCreationTool.Set(value);
    }
    
    public bool ShowTrackDetectorTool
    {
        get => _showTrackDetectorTool.AsBool();
        set => _showTrackDetectorTool.Set(value);
    }
    
    public bool ShowPoint2PointMeasurementTool
    {
        get => _showPoint2PointMeasurementTool.AsBool();
        set => _showPoint2PointMeasurementTool.Set(value);
    }
    
    public bool ShowClassificationTool
    {
        get => _showClassificationTool.AsBool();
        set => _showClassificationTool.Set(value);
    }
    
    public bool ShowPlatformDetectorTool
    {
        get => _showPlatformDetectorTool.AsBool();
        set => _showPlatformDetectorTool.Set(value);
    }
    
    public bool ShowOverheadLineTool
    {
        get => _showOverheadLineTool.AsBool();
        set => _showOverheadLineTool.Set(value);
    }
    
    public bool ShowObjectRegistrationTool
    {
        get => _showObjectRegistrationTool.AsBool();
        set => _showObjectRegistrationTool.Set(value);
    }
    
    /// <summary>
    /// Both the property and its key end in Inspector rather than Tool, unlike the other eighteen
    /// entries.
    /// </summary>
    public bool ShowSmoothnessInspector
    {
        get => _showSmoothnessInspector.AsBool();
        set => _showSmoothnessInspector.Set(value);
    }
    
    public bool ShowCuttingTool
    {
        get => _showCuttingTool.AsBool();
        set => _showCuttingTool.Set(value);
    }
    
    public bool ShowGeoTiffTool
    {
        get => _showGeoTiffTool.AsBool();
        set => _showGeoTiffTool.Set(value);
    }
    
    /// <summary>
    /// ShowMapViewTool, ShowPanoramaViewTool and ShowOrthoPhotoTool each have their own entry, so
    /// each can be hidden alone.
    /// </summary>
    public bool ShowMapViewTool
    {
        get => _showMapViewTool.AsBool();
        set => _showMapViewTool.Set(value);
    }
    
    public bool ShowPanoramaViewTool
    {
        get => _showPanoramaViewTool.AsBool();
        set => _showPanoramaViewTool.Set(value);
    }
    
    public bool ShowOrthoPhotoTool
    {
        get => _showOrthoPhotoTool.AsBool();
        set => _showOrthoPhotoTool.Set(value);
    }
    
    public bool ShowDeleteScanPointsTool
    {
        get => _showDeleteScanPointsTool.AsBool();
        set => _showDeleteScanPointsTool.Set(value);
    }
    
    #region private fields

    /// <summary>
    /// Each entry takes a key string and a default of true, so a tool is shown while its entry has
    /// not been set otherwise.
    /// </summary>
    private readonly SettingsEntry _showChainageLineTool = new("ShowChainageLineTool", true);
    private readonly SettingsEntry _showCollisionTool = new("ShowCollisionTool", true);
    private readonly SettingsEntry _showTrainCollisionTestTool = new("ShowTrainCollisionTestTool", true);
    private readonly SettingsEntry _showRegisteredPointsTool = new("ShowRegisteredPointsTool", true);
    private readonly SettingsEntry _showTrackDetailsTool = new("ShowTrackDetailsTool", true);
    private readonly SettingsEntry _showProfileCreationTool = new("ShowProfileCreationTool", true);
    private readonly SettingsEntry _showTrackDetectorTool = new("ShowTrackDetectorTool", true);
    private readonly SettingsEntry _showPoint2PointMeasurementTool = new("ShowPoint2PointMeasurementTool", true);
    private readonly SettingsEntry _showClassificationTool = new("ShowClassificationTool", true);
    private readonly SettingsEntry _showPlatformDetectorTool = new("ShowPlatformDetectorTool", true);
    private readonly SettingsEntry _showOverheadLineTool = new("ShowOverheadLineTool", true);
    private readonly SettingsEntry _showObjectRegistrationTool = new("ShowObjectRegistrationTool", true);
    private readonly SettingsEntry _showSmoothnessInspector = new("ShowSmoothnessInspector", true);
    private readonly SettingsEntry _showCuttingTool = new("ShowCuttingTool", true);
    private readonly SettingsEntry _showGeoTiffTool = new("ShowGeoTiffTool", true);
    private readonly SettingsEntry _showMapViewTool = new("ShowMapViewTool", true);
    private readonly SettingsEntry _showPanoramaViewTool = new("ShowPanoramaViewTool", true);
    private readonly SettingsEntry _showOrthoPhotoTool = new("ShowOrthoPhotoTool", true);
    private readonly SettingsEntry _showDeleteScanPointsTool = new("ShowDeleteScanPointsTool", true);
    
    #endregion

    /// <summary>
    /// Yields all nineteen entries in declaration order. A field left out here is not part of the
    /// sequence the base class receives, although its property still reads and writes the field
    /// directly.
    /// </summary>
    protected override IEnumerable<SettingsEntry> EnumerateEntries()
    {
        // The order here follows the property declarations; keeping the two in step makes a
        // missing entry easy to spot.
        yield return _showChainageLineTool;
        yield return _showCollisionTool;
        yield return _showTrainCollisionTestTool;
        yield return _showRegisteredPointsTool;
        yield return _showTrackDetailsTool;
        yield return _showProfileCreationTool;
        yield return _showTrackDetectorTool;
        yield return _showPoint2PointMeasurementTool;
        yield return _showClassificationTool;
        yield return _showPlatformDetectorTool;
        yield return _showOverheadLineTool;
        yield return _showObjectRegistrationTool;
        yield return _showSmoothnessInspector;
        yield return _showCuttingTool;
        yield return _showGeoTiffTool;
        yield return _showMapViewTool;
        yield return _showPanoramaViewTool;
        yield return _showOrthoPhotoTool;
        yield return _showDeleteScanPointsTool;
    }
}
