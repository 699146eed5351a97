/*
 * Runs rail detection again at the current detection's track data on a worker thread and hands the
 * new result to the tool without accepting it. It can run only when there is a target, a rail
 * geometry is chosen and the tool is not busy, and Ctrl+F triggers it.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

using Brimeto.Rw.Core.PatternMatching.Objects;
using Brimeto.Rw.GedoScan2.Core.RailDetection;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Initialization;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Settings;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Commands
{
    public class FindRailsCommand : AsyncCommandBase
    {
        public FindRailsCommand(TrackDetectorTool trackDetectorTool)
        {
            TrackDetectorTool = trackDetectorTool;
            // These three listeners cover every value that CanExecute reads.
            ListenOn(trackDetectorTool, vm => vm.DetectionResult);
            ListenOn(trackDetectorTool.Settings, vm => vm.RailGeometry);
            ListenOn(trackDetectorTool, vm => vm.IsBusy);
            KeyGesture = new KeyGesture(System.Windows.Input.Key.F, System.Windows.Input.ModifierKeys.Control);
        }

        private TrackDetectorTool TrackDetectorTool { get; }

        private bool TrackDetectorIsBusy => TrackDetectorTool.IsBusy;

        private RailGeometry RailGeometry => TrackDetectorTool.Settings.RailGeometry;

        private LocalTrackData CurrentTarget => TrackDetectorTool.DetectionResult?.LocalTrackData;

        public override bool CanExecute(object parameter)
        {
            return CurrentTarget != null && RailGeometry != null && !TrackDetectorIsBusy;
        }

        protected override async Task ExecuteAsync(object parameter, CancellationToken ct)
        {
            TrackDetectorTool.IsBusy = true;
            try
            {
                // CurrentTarget is read inside the lambda, so it is the target at the moment the
                // worker starts.
                DetectionResult result = await Task.Run(() => FindRails(CurrentTarget), ct);
                TrackDetectorTool.UpdateDetectionResult(result, false);
            }
            finally
            {
                TrackDetectorTool.IsBusy = false;
            }
        }

        private DetectionResult FindRails(LocalTrackData target)
        {
            // A missing target yields a NotDetectedAllTracksLost result instead of an exception.
            if (target == null)
                return new DetectionResult(null, TrackDetectionIssue.NotDetectedAllTracksLost);

            using (RailDetector detector = TrackDetectorTool.GetDetector())
            {
                // The true flag differs from the false that is used when detecting at a predicted
                // point.
                return detector.DetectRailsAt(target, true);
            }
        }
    }
}
