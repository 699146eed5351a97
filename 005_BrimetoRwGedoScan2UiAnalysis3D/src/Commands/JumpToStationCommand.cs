/*
 * Asks the user for a station on the primary track, starting from the camera's current station or
 * else the track's begin station, and moves the tool's 3D camera there. A cancelled dialog or a
 * station the track cannot evaluate leaves the camera unchanged. A camera already following the
 * track is only re-centred; otherwise the track camera is switched on at the chosen local station.
 */
using System.Windows;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.Properties;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Windows.StationInputDialog;
using Brimeto.Rw.Wpf.SdeViewer;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.Commands
{
    internal class JumpToStationCommand : CommandBase
    {
        private readonly Analysis3DTool _parent;

        public JumpToStationCommand(Analysis3DTool parent)
        {
            _parent = parent;
            // Re-evaluates CanExecute whenever PrimaryTrack changes, since the command needs a
            // track.
            ListenOn<Analysis3DTool, global::Brimeto.Rw.Core.Track.BSplineTrack>(parent, vm => vm.PrimaryTrack);
        }

        public override bool CanExecute(object parameter)
        {
            return _parent.PrimaryTrack != null;
        }
        protected override void DoExecute(object parameter)
        {
            global::Brimeto.Rw.Core.Track.BSplineTrack primaryTrack = _parent.PrimaryTrack;
            global::Brimeto.Rw.Core.Track.ITrackInfo cameraTrackInfo = _parent.CameraTrackInfo;
            var title = Localizer.Get("MoveToStationDialog/Title");
            var message = Localizer.Get("MoveToStationDialog/Message");
            var station = cameraTrackInfo != null ? cameraTrackInfo.GlobalStation : primaryTrack.BeginStation;
            var dialog = new StationInputDialog(primaryTrack, station, title, message);
            if (dialog.ShowDialog() != true ||
                !primaryTrack.TryEvaluateAtGlobalStation(dialog.Value, out cameraTrackInfo))
            {
                return;
            }

            PointCloud3DViewModel viewModel = _parent.PointCloud3DViewModel;

            if (viewModel.CameraFollowsTrack)
            {
                viewModel.CenterOnLocalChainage(cameraTrackInfo.LocalStation);
            }
            else
            {
                viewModel.EnableTrackCamera(primaryTrack, cameraTrackInfo.LocalStation);
            }
        }
    }
}
