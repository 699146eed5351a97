/*
 * Declares detection outcomes and a point-picking handler contract. A handler holds mode settings,
 * the current track and cloud view, a busy flag with change event, a detection state and target
 * coordinates. UpdateAsync takes a picking result and measurement, and GetGlObject supplies an
 * object for drawing.
 */
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.Settings;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

namespace Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking;

/// <summary>
/// DetectionNotStarted is the first member, so it is the default value of an unset field of this
/// type.
/// </summary>
public enum DetectionState
{
    DetectionNotStarted,
    Success,
    NoTrackFound,
    NoPointsFound,
    FitFailed,

    // The names the project explorer's point pickers and the 3D analysis use, as same-value aliases.
    NotChecked = DetectionNotStarted,
    Start = DetectionNotStarted,
    IsValid = Success,
    NotDetected = NoPointsFound,
    NotEnoughPoints = NoPointsFound,
    NotPlanar = FitFailed
}    // DetectionState
    
public interface IHandler
{
    IRegisteredPointsSettingsMode Settings { get; }

    BSplineTrack? CurrentTrack { get; set; }

    DetectionState State { get; }

    PointCloud3DViewModel? PointCloud3D { get; set; }   

    MeasurementViewModel? Measurement { get; }
    
    Point3D TargetCoordinates { get; }  
    
    bool IsBusy { get; set; }

    event EventHandler? IsBusyChanged;

    void RefreshSettings();

    Task<bool> UpdateAsync(PickingResultViewModel pickingResult, MeasurementViewModel measurement);

    /// <summary>
    ///  This method is called by the point cloud visualization.
    /// </summary>
    IOpenGlObject? GetGlObject();
}
