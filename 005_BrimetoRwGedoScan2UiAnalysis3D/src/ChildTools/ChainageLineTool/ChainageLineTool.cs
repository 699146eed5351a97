/*
 * Picks how chainage along the active track is defined from what the track already carries, keeps
 * that choice as the active mode, and passes clicks and drawing to it. The mode objects are
 * created once and share the logger. Each time a mode is assigned as active, it gets the active
 * track through LinkedTrack. Track changes end in UpdateTrackAndMode, which must set ActiveTrack
 * before ActiveMode.
 */
using System.Collections.ObjectModel;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

using SharpGL;

using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Metadata.Generic.ChainageScalePoints;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.Design;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.ManualScalePoints;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.ManualStationEquations;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.MeasuredTrajectory;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.MeasuredTrajectoryExternalChainage;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.Shared;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool;

public sealed class ChainageLineTool : AvalonToolBase, IAnalysisAvalonTool
{
    private const string ToolContentId = "ChainageLineTool";

    private readonly ILogger<ChainageLineTool> _logger;

    private readonly MeasuredTrajectoryMode _modeMeasured;
    private readonly MeasuredTrajectoryExternalChainageMode _modeMeasuredWithExternalChainage;
    private readonly DesignMode _modeDesign;
    private readonly ManualStationEquationsMode _manualStationEquations;
    private readonly ManualScalePointsMode _scalePointsMode;

    private IChainageLineToolMode _activeMode;
    private ILinkedTrack _activeTrack;

    public ChainageLineTool(ILogger<ChainageLineTool> logger)
        : base(ToolContentId)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        _modeMeasured = new(logger);
        _modeMeasuredWithExternalChainage = new(logger);
        _modeDesign = new(logger);
        _manualStationEquations = new(logger);
        _scalePointsMode = new(logger);


        // Design mode is left out of this list. The ActiveMode setter adds it while it is active
        // and removes it once another mode is chosen.
        AvailableModes =
        [
            _modeMeasured,
            _modeMeasuredWithExternalChainage,
            _manualStationEquations,
            _scalePointsMode,
        ];
    }

    public IAnalysis3D ActiveAnalysis { get; set; }

    public ValueTask OnToolActivatedAsync(
        IAnalysis3D activeAnalysis,
        ITrackInfo trackInfo,
        CameraChangedEventArgs cameraOrientation
        )
    {
        // Only the primary track is used; the track info and camera arguments are ignored.
        return OnPrimaryTrackChangedAsync(activeAnalysis.PrimaryTrack);
    }

    public ValueTask OnToolDeactivatedAsync()
    {
        // Drops the track and falls back to the measured trajectory mode.
        ActiveTrack = null;
        ActiveMode = _modeMeasured;
        ActiveTrackOriginalMode = _modeMeasured.Mode;

        return ValueTask.CompletedTask;
    }

    public async ValueTask OnPrimaryTrackChangedAsync(ILinkedTrack primaryLink)
    {
        try
        {
            BSplineTrack track = null;
            if (primaryLink != null)
            {
                // Waits at most five seconds for the track. Any exception is logged and the tool
                // resets as if there were no track.
                track = await primaryLink.GetTrackAsync(TimeSpan.FromSeconds(5));
            }
            UpdateTrackAndMode(primaryLink, track);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "OnPrimaryTrackChanged");
            UpdateTrackAndMode(null, null);
        }
    }

    public ValueTask<bool> OnScanPointClickAsync(PickingResultViewModel pickingResult, MeasurementViewModel measurement)
    {
        // The click is always reported as handled, even with no active mode.
        ActiveMode?.OnScanPointClick(measurement);

        return ValueTask.FromResult(true);
    }

    /// <summary>
    /// The first match wins: a laser application track gets design mode, then design information,
    /// station equations and scale point metadata each select their own mode, and anything else is
    /// measured. So a track with both station equations and scale points gets the station equations
    /// mode.
    /// </summary>
    private void UpdateTrackAndMode(ILinkedTrack link, BSplineTrack track)
    {
        if (track is null)
        {
            ActiveTrack = null;
            ActiveMode = _modeMeasured;
            ActiveTrackOriginalMode = _modeMeasured.Mode;
            OnPropertyChanged(nameof(CanChangeMode));
            return;
        }

        // Must come first, because the ActiveMode setter hands ActiveTrack to the mode. In the
        // other order the mode would receive the previous track.
        ActiveTrack = link;
        if (track.TrackSource == BSplineTrackSource.LaserApplication)
        {
            ActiveMode = _modeDesign;
        }
        else if (track.ChainageLine.HasDesignInformation)
        {
            ActiveMode = _modeMeasuredWithExternalChainage;
        }
        else if (track.ChainageLine.HasStationEquations)
        {
            ActiveMode = _manualStationEquations;
        }
        else if (track.Metadata.TryGetGenericMetadata<ChainageScalePointsMetadata>(out _))
        {
            ActiveMode = _scalePointsMode;
        }
        else
        {
            ActiveMode = _modeMeasured;
        }

        // Keeps the detected mode so CanChangeMode still knows it after the user picks another
        // one.
        ActiveTrackOriginalMode = ActiveMode.Mode;

        OnPropertyChanged(nameof(CanChangeMode));
        _logger.LogInformation("{mode} '{track}'", ActiveMode?.Mode, link);
    }

    public ILinkedTrack ActiveTrack
    {
        get => _activeTrack;
        private set
        {
            _activeTrack = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// False for tracks detected with design, station equation or scale point chainage.
    /// </summary>
    public bool CanChangeMode => ActiveTrack != null && ActiveTrackOriginalMode == ChainageLineToolMode.MeasuredTrajectory;

    public ChainageLineToolMode ActiveTrackOriginalMode { get; private set; }

    public ObservableCollection<IChainageLineToolMode> AvailableModes { get; }

    public IChainageLineToolMode ActiveMode
    {
        // Until a mode is assigned, this falls back to the first available mode, the measured
        // trajectory.
        get => _activeMode ?? AvailableModes[0];
        set
        {
            _activeMode = value;
            if (value != null && !AvailableModes.Contains(value))
            {
                AvailableModes.Add(value);
            }
            OnPropertyChanged();
            if (value?.Mode != ChainageLineToolMode.Design)
            {
                AvailableModes.Remove(_modeDesign);
            }

            if (value != null)
            {
                // In ChainageLineToolModeBase this assignment clears the measurement and the
                // unsaved flag, even when the track is the same.
                value.LinkedTrack = ActiveTrack;
                if (IsVisible) // don't log creation
                {
                    _logger.LogInformation("{mode} '{track}'", value.Mode, value.LinkedTrack);
                }
            }
        }
    }

    public void Draw(OpenGL gl, Point3D cameraOffset)
    {
        // Nothing is drawn unless the tool is both visible and selected.
        if (!IsVisible || !IsSelected)
        {
            return;
        }
        ActiveMode?.Draw(gl, cameraOffset);
    }
}
