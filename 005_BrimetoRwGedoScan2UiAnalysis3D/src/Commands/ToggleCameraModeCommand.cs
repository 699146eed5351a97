/*
 * Switches the tool's 3D camera between following the primary track and free movement, and is
 * enabled only while a primary track exists.
 */
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.Properties;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.SdeViewer;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.Commands
{
    internal class ToggleCameraModeCommand : CommandBase
    {
        private readonly Analysis3DTool _parent;

        public ToggleCameraModeCommand(Analysis3DTool parent)
        {
            _parent = parent;
            // Only PrimaryTrack is listened on, because Measurement does not affect availability
            // and only selects the station to return to.
            ListenOn<Analysis3DTool, BSplineTrack>(parent, vm => vm.PrimaryTrack);
        }

        protected BSplineTrack PrimaryTrack => _parent.PrimaryTrack;

        protected MeasurementViewModel Measurement => _parent.Measurement;

        protected PointCloud3DViewModel PointCloud3DViewModel => _parent.PointCloud3DViewModel;

        public override bool CanExecute(object parameter)
        {
            return PrimaryTrack != null;
        }

        protected override void DoExecute(object parameter)
        { 
            // Leaving free mode puts the camera back on the track at the current measurement's
            // local station when one exists; otherwise EnableTrackCamera is called without a
            // station.
            if (PointCloud3DViewModel.CameraFollowsTrack) 
            { 
                PointCloud3DViewModel.EnableFreeCamera(); 
            } 
            else if (Measurement != null) 
            { 
                PointCloud3DViewModel.EnableTrackCamera(PrimaryTrack, Measurement.LocalStation); 
            } 
            else 
            { 
                PointCloud3DViewModel.EnableTrackCamera(PrimaryTrack); 
            } 
        }
    }
}
