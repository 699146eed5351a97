/*
 * Ctrl+T switches the point-cloud view between perspective and a combined elevation-and-direction
 * view that follows the currently estimated track. The command can run only while an estimated
 * track exists, and it re-checks this whenever EstimatedTrack changes. Before the mode flips, the
 * viewer is attached to the estimated track if it follows no track or a different one. When the
 * detection result carries a local chainage estimate inside the track's station range, the camera
 * starts at that chainage.
 */
using System.Windows.Input;

using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Core.RailDetection;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Camera;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Commands;

public class ToggleCameraCommand : CommandBase
{
    public ToggleCameraCommand(TrackDetectorTool trackDetectorTool)
    {
        TrackDetectorTool = trackDetectorTool;
        KeyGesture = new KeyGesture(Key.T, ModifierKeys.Control);
        ListenOn(TrackDetectorTool, vm => vm.EstimatedTrack);
    }

    private TrackDetectorTool TrackDetectorTool { get; }

    private PointCloud3DViewModel PointCloud3DViewModel => TrackDetectorTool.PointCloud3DViewModel;

    public override bool CanExecute(object parameter)
    {
        return TrackDetectorTool.EstimatedTrack != null;
    }

    protected override void DoExecute(object parameter)
    {
        var estimatedTrack = TrackDetectorTool.EstimatedTrack;
        // This attachment runs on both directions of the toggle. It is skipped when the viewer
        // already follows this track, so repeated toggles keep the current camera position.
        if (PointCloud3DViewModel.TrackToFollow != estimatedTrack && estimatedTrack != null)
        {
            FixCamera(estimatedTrack);
        }

        // Perspective goes to the combined Elevation|Direction mode (the section view). Direction
        // alone (the front view), or the combined mode, goes back to Perspective. Any other mode,
        // such as the bird's-eye view, throws NotSupportedException.
        PointCloud3DViewModel.CameraProjectionMode = PointCloud3DViewModel.CameraProjectionMode switch
        {
            CameraProjectionMode.Perspective => CameraProjectionMode.Elevation | CameraProjectionMode.Direction,
            CameraProjectionMode.Direction  => CameraProjectionMode.Perspective,
            CameraProjectionMode.Elevation | CameraProjectionMode.Direction => CameraProjectionMode.Perspective,
            _ => throw new NotSupportedException(PointCloud3DViewModel.CameraProjectionMode.ToString())
        };
    }

    private void FixCamera(BSplineTrack estimatedTrack)
    {
        var localTrackData = TrackDetectorTool.DetectionResult?.LocalTrackData;
        if (localTrackData == null)
        {
            PointCloud3DViewModel.EnableTrackCamera(estimatedTrack);
            return;
        }

        var localChainageEstimate = localTrackData.LocalChainageEstimate;
        // Both bounds are inclusive. For example, with stations 100 to 250 and an estimate of 300,
        // the camera is enabled without a start position.
        if (localChainageEstimate < estimatedTrack.LocalBeginStation || estimatedTrack.LocalEndStation < localChainageEstimate)
        {
            PointCloud3DViewModel.EnableTrackCamera(estimatedTrack);
            return;
        }

        PointCloud3DViewModel.EnableTrackCamera(estimatedTrack, localChainageEstimate);
    }
}
