/*
 * Accepts the current detection result as a track point and moves detection forward, either by one
 * step or by an automatic run. CanExecute and ExecuteAsync both read the result through a tolerant
 * view that turns a confident out-of-bounds result into a clean one. In manual mode the result is
 * appended to the tool's TrackData, and the next point is predicted from that list and detected on
 * a worker thread. In automatic mode a dialog runs while rendering is locked. ExecuteAsync keeps
 * the tool busy for the whole run and hands the new result back to the tool.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Core.RailDetection;
using Brimeto.Rw.GedoScan2.Core.RailDetection.Predict;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.DetectionDialog;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Initialization;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Settings;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.SdeViewer;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Commands
{
    public class AcceptDetectedTrackItemCommand : AsyncCommandBase
    {
        public AcceptDetectedTrackItemCommand(TrackDetectorTool trackDetectorTool)
        {
            TrackDetectorTool = trackDetectorTool;
            // CanExecute is re-evaluated when the tool's DetectionResult changes, and validation
            // errors of the settings are listened to as well.
            ListenOn(trackDetectorTool, vm => vm.DetectionResult);
            ListenOnValidationErrors(trackDetectorTool.Settings);
            // One predictor serves every manual step, and it is given the tool's settings view
            // model.
            _predictor = new TrackPredictor(trackDetectorTool.Settings);
        }

        private TrackDetectorTool TrackDetectorTool { get; }

        private TrackDetectorSettingsViewModel Settings => TrackDetectorTool.Settings;

        /// <summary>
        /// A result flagged NotDetectedOutOfBounds is still usable when it carries track data and
        /// its confidence is above 0.25. It is then repackaged with no issue, keeping its data and
        /// confidence. For example, a confidence of 0.3 gives a clean result, while 0.25 is
        /// returned unchanged. All other results pass through as they are.
        /// </summary>
        private DetectionResult TolerantDetectionResult
        {
            get
            {
                DetectionResult result = TrackDetectorTool.DetectionResult;
                if (result == null)
                    return null;

                if (result.LocalTrackData != null &&
                    result.Issue == TrackDetectionIssue.NotDetectedOutOfBounds &&
                    result.Confidence > 0.25)
                    return new DetectionResult(result.LocalTrackData, TrackDetectionIssue.None, result.Confidence);

                return result;
            }
        }

        private BSplineTrack EstimatedTrack => TrackDetectorTool.EstimatedTrack;

        private ObservableCollection<DetectionResult> TrackData => TrackDetectorTool.TrackData;

        private PointCloud3DViewModel PointCloud3DViewModel => TrackDetectorTool.PointCloud3DViewModel;

        public override bool CanExecute(object parameter)
        {
            // Acceptance is refused whenever AppArmor.Check(202u) fails.
            if (!AppArmor.Check(202u))
                return false;

            DetectionResult result = TolerantDetectionResult;
            if (result == null || result.HasError)
                return false;

            // Without a projection of the estimated track there is nothing to compare against, so
            // any error-free result may be accepted.
            var lpp = EstimatedTrack?.LocalTrackProjection;
            if (lpp == null)
                return true;

            // The result is accepted only if its track centre projects beyond the last data knot
            // of the estimated track, which rejects points already covered. For example, with the
            // last knot at 120 and a projection at 118 the result is false.
            double lastChainageOfEstimatedTrackData = TrackDetectorTool.EstimatedTrackLastDataKnot;
            ILocalTrackProjectionResult projectionResult = lpp.Project(result.LocalTrackData.TrackCenter, true);
            return lastChainageOfEstimatedTrackData < projectionResult.ParametricSplineLocation;
        }

        protected override async Task ExecuteAsync(object parameter, CancellationToken ct)
        {
            DetectionResult existingResult = TolerantDetectionResult;
            if (existingResult == null || existingResult.HasError)
                return;

            TrackDetectorTool.IsBusy = true;
            try
            {
                // Detection waits for the OpenGL rendering threads, with a limit of 2000, before
                // it uses the point cloud.
                await PointCloud3DViewModel.WaitForOpenGlRenderingThreadsAsync(2000);
                DetectionResult result = await AcceptAsync(existingResult);
                // The true flag sets this call apart from manual corrections and FindRails, which
                // both pass false.
                TrackDetectorTool.UpdateDetectionResult(result, true);
            }
            finally
            {
                // IsBusy is reset in finally, so a failed detection does not leave the tool stuck
                // busy.
                TrackDetectorTool.IsBusy = false;
            }
        }

        private async Task<DetectionResult> AcceptAsync(DetectionResult existingResult)
        {
            Settings.IsExpanded = false;
            TrackDetectorTool.SetPageState(TrackDetectionPage.ResetPage);
            DetectionResult detectionResult;
            if (!Settings.AutomaticDetection)
            {
                // The accepted result is added to TrackData before prediction, because
                // PredictPoint extrapolates from that list.
                TrackData.Add(existingResult);
                detectionResult = await Task.Run(PredictAndDetect);
            }
            else
            {
                Logger.Debug("Disable Rendering...");
                // Rendering stays locked until the using block disposes the lock, so the 3D view
                // does not render while the dialog detects.
                IDisposable renderingLock = await TrackDetectorTool.PointCloud3DViewModel.GetRenderingLockAsync();
                Logger.Debug("Rendering is disabled.");
                using (renderingLock)
                {
                    var sw = Stopwatch.StartNew();

                    // The chainage before and after the run gives the distance covered for the
                    // debug log. For example, 50 m in 10 s logs 5.0m/s.
                    double lcStart = GetLastLocalChainageEstimate();
                    var detectionDialog = new AutomaticDetectionDialog(TrackDetectorTool);
                    detectionResult = await detectionDialog.ShowAutomaticDetectionDialogAsync();
                    sw.Stop();
                    double diff = GetLastLocalChainageEstimate() - lcStart;
                    Logger.DebugFormat("Detected {0:F1}m in {1:F1} seconds = {2:F1}m/s", diff, sw.Elapsed.TotalSeconds, diff / sw.Elapsed.TotalSeconds);
                }

                Logger.Debug("Enable Rendering.");
            }

            return detectionResult;
        }

        private DetectionResult PredictAndDetect()
        {
            LocalTrackData prediction = _predictor.PredictPoint(TrackData);
            // A new detector is created for each prediction and disposed once the rails are
            // detected.
            using (RailDetector detector = TrackDetectorTool.GetDetector())
            {
                return detector.DetectRailsAt(prediction, false);
            }
        }

        /// <summary>
        /// The result is 0 when TrackData is empty or when its last entry is not valid.
        /// </summary>
        private double GetLastLocalChainageEstimate()
        {
            int cnt = TrackData.Count;
            if (cnt > 0)
            {
                DetectionResult result = TrackData[cnt - 1];
                if (result.IsValid)
                    return result.LocalTrackData.LocalChainageEstimate;
            }

            return 0;
        }

        private readonly TrackPredictor _predictor;
    }
}
