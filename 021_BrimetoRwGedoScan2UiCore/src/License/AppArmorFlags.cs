/*
 * Licence ids of the 3D model and 2D export functions, checked through AppArmor.Check: building and
 * editing the 3D model belong to the point cloud module (202), the exports to their own modules
 * (WinLue 203, clearance gauging / ClearRoute 204, Elronor 206).
 */
namespace Brimeto.Rw.GedoScan2.Ui.Core.License;

public enum AppArmorFlags : uint
{
    GENERATE_MODEL_3D = 202,
    EDIT_MODEL_3D = 202,
    EXPORT_WINLUE = 203,
    EXPORT_CLEARANCE_GAUGING_RESULTS = 204,
    EXPORT_ELRONOR = 206
}

/// <summary>
/// Licence ids of the data modules, checked through AppArmor.Check: track formats and data editing
/// belong to the preprocessing module (201), the 2D exports to their own modules.
/// </summary>
public static class AppModule
{
    public const uint CommonTrackFormat = 201;
    public const uint GedoDataEditingModule = 201;
    public const uint Export2DClearRoute = 204;
    public const uint Export2DElroNor = 206;
}

/// <summary>Licence ids of the scan kinds: 3D scans (point cloud module 202), IMU data (preprocessing module 201).</summary>
public static class FeatureIds
{
    public const uint GedoImu = 201;
    public const uint Gedo3DScan = 202;
}

/// <summary>Licence id of the IMU direct processing (preprocessing module 201).</summary>
public static class GecoFunctions
{
    public const uint ImuDirectProcessing = 201;
}

/// <summary>Licence ids of the data access levels: editing (201) and reading (202) of measurement data.</summary>
public enum AppAuthorizationLevel : uint
{
    EditData = 201,
    ReadData = 202
}
