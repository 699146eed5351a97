/*
 * Saves the accepted points as a .track file in the current project's tracks folder and adds that
 * track to the active analysis. The user names the track in a dialog whose validator rejects the
 * names of existing .track files. CreateTrack then fits a local B-spline through the points and
 * pairs it with a chainage line. After writing, the tool is reset and hidden before the add-track
 * request is sent through the Mediator.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.GedoScan2.Core.RailDetection;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Requests;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Windows.TextInputDialog;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Commands
{
    public class SaveDetectedTrackCommand : AsyncCommandBase
    {
        public SaveDetectedTrackCommand(TrackDetectorTool trackDetectorTool)
        {
            TrackDetectorTool = trackDetectorTool ?? throw new ArgumentNullException(nameof(trackDetectorTool));
            ListenOn(trackDetectorTool.TrackData, vm => vm.Count);
        }

        private TrackDetectorTool TrackDetectorTool { get; }

        private System.Collections.ObjectModel.ObservableCollection<DetectionResult> TrackData => TrackDetectorTool.TrackData;

        public override bool CanExecute(object parameter) => AppArmor.Check(202u) && TrackData.Count >= 2;

        protected override Task ExecuteAsync(object parameter, System.Threading.CancellationToken ct)
        {
            DirectoryInfo? tracksDirectory = GetTracksDirectory();
            // Without an open project or an existing tracks folder, the command ends quietly.
            if (tracksDirectory == null || !tracksDirectory.Exists)
                return Task.CompletedTask;

            // The names of existing .track files, without their extension, become the invalid
            // names.
            string[] invalidNames = GetInvalidNames(tracksDirectory);
            var validator = new FilenameInputValidator(invalidNames);
            var trackNameDialog = new TextInputDialog(Application.Current.MainWindow, "SaveTrackDialog/Title",
                                                      "SaveTrackDialog/Message", validator);

            if (!trackNameDialog.ShowDialog().GetValueOrDefault())
                return Task.CompletedTask;

            string trackName = trackNameDialog.Text;
            BSplineTrack track = CreateTrack();

            string targetFile = Path.Combine(tracksDirectory.FullName, trackName + ".track");
            // A file with that name still stops the save with an exception, so an existing track
            // is never overwritten.
            if (File.Exists(targetFile))
                throw new InvalidOperationException("Filename already exists: '" + targetFile + "'");

            using (FileStream f = File.Create(targetFile))
                BSplineTrack.ToStream(track, f);

            // Reset runs only after the file is written, so a failed write keeps the detected
            // points.
            TrackDetectorTool.Reset();
            TrackDetectorTool.IsVisible = false;
            var ActiveAnalysis = TrackDetectorTool.ActiveAnalysis;
            return Mediator.AddTrackToAnalysisAsync(new AddTrackToAnalysisRequest(track, trackName, ActiveAnalysis));
        }

        private static DirectoryInfo? GetTracksDirectory()
        {
            var current = GedoScan2Project.Current;
            if (current == null)
                return null;

            return new DirectoryInfo(current.TracksDirectory);
        }

        private static string[] GetInvalidNames(DirectoryInfo tracksDirectory)
        {
            return tracksDirectory.EnumerateFiles("*.track")
                                  .Select(s => Path.GetFileNameWithoutExtension(s.Name))
                                  .ToArray();
        }

        private BSplineTrack CreateTrack()
        {
            // Half the detection step size is used for the spline and for chainage sampling. For
            // example, a step size of 2 gives 1.
            double stepSize = TrackDetectorTool.Settings.StepSize / 2;
            double referenceGauge = TrackDetectorTool.Settings.ReferenceGauge;
            double baseCant = TrackDetectorTool.Settings.BaseCant;
            var trackData = TrackData.Select(ToTrackDataPoint).ToList();
            var localTrack = new LocalBSplineTrack(trackData, stepSize, BSplineTrackSource.AutomaticRailDetection, referenceGauge, baseCant, 0);

            var trackCenters = TrackData.Select(s => s.LocalTrackData.TrackCenter);
            // The chainage line runs from 0 to the 2D length of the fitted reference spline and
            // follows the raw track centres.
            double length = localTrack.ReferenceSpline.Length2D();
            var chainageLine = new ChainageLine(trackCenters, stepSize, 0, length);
            return new BSplineTrack(localTrack, chainageLine);
        }

        /// <summary>
        /// Only the centre position, InclinationCw and Gauge are kept, and both side arguments are
        /// set to Side.Left.
        /// </summary>
        private static TrackDataPoint ToTrackDataPoint(DetectionResult dr)
        {
            var ld = dr.LocalTrackData;
            var p = ld.TrackCenter;
            return new TrackDataPoint(p.X, p.Y, p.Z,
                                      ld.InclinationCw, ld.Gauge, Side.Left, Side.Left);
        }
    }
}
