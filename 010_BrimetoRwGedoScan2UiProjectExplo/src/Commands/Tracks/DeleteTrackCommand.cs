/*
 * Deletes a track's file from the project, first refusing with an error dialog if any 3D analysis
 * links a track of the same name. Names are compared case-insensitively under the current culture.
 * Without a parameter, the user must confirm the deletion. After deletion, every registered point
 * measured on that track is swapped for a rebuilt point. If ProjectExplorerTool.Instance is null,
 * nothing happens.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Tracks;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Tracks
{
    public class DeleteTrackCommand : CommandBase
    {
        private readonly TrackNodeViewModel _track;

        public DeleteTrackCommand(TrackNodeViewModel track)
        {
            _track = track;
        }
        
        public override bool CanExecute(object parameter)
        {
            // The command is disabled whenever AppArmor.IsDemo() returns true.
            return !AppArmor.IsDemo();
        }

        protected override void DoExecute(object parameter)
        {
            var filePath = _track.FullPath;
            var trackName = _track.Header;
            var projectExplorer = ProjectExplorerTool.Instance;
            if (projectExplorer == null)
            {
                return;
            }

            // The link check runs before any confirmation, so a linked track never reaches the
            // confirmation prompt.
            var linkedAnalysisName = FindAnyLinkedAnalysis(trackName, projectExplorer);
            if (linkedAnalysisName != null)
            {
                var dialogTitle = Localizer.Get("CannotDeleteTrackDialog/Title");
                var dialogMessage = Localizer.Get("CannotDeleteTrackDialog/FormattedMessage", new object[] { trackName, linkedAnalysisName });
                Dialogs.Show(dialogMessage, dialogTitle, MessageBoxButton.OK, MessageBoxImage.Error);

                return;
            }

            // Any non-null parameter skips the confirmation and deletes at once.
            if (parameter == null)
            {
                var title = Localizer.Get("ConfirmDeleteTrackDialog/Title");
                var userDecision = Dialogs.Show(Localizer.Get("ConfirmDeleteTrackDialog/Message"), title, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (userDecision != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            // A blank or missing path skips the file deletion, but the registered points are still
            // refreshed.
            if (!string.IsNullOrWhiteSpace(filePath) && File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            FixRegisteredPoints(trackName, projectExplorer);
        }

        private static string FindAnyLinkedAnalysis(string trackName, ProjectExplorerTool projectExplorer)
        {
            foreach (var analysis in projectExplorer.Analysis3DRootNode)
            {
                // The analysis Header returned is the first analysis found, for example one whose
                // linked "TRACK1" matches "Track1".
                if (analysis.LinkedTracks.Any(a => IsSameName(a.Name, trackName)))
                {
                    return analysis.Header;
                }
            }

            return null;
        }

        private static void FixRegisteredPoints(string trackName, ProjectExplorerTool projectExplorer)
        {
            foreach (var points in projectExplorer.Analysis3DRootNode.Select(s => s.RegisteredPointList.RegisteredPoints))
            {
                // ToArray takes a snapshot because the loop below removes and inserts in the same
                // list.
                var fromDeletedTrack = points.Where(w => w.Measurement != null && IsSameName(w.Measurement.TrackName, trackName)).ToArray();
                foreach (var affectedPoint in fromDeletedTrack)
                {
                    // Trigger a changed event by replacing with a new RegisteredPoint
                    var indexOfPoint = points.IndexOf(affectedPoint);
                    // Reinserting at the same index keeps the list order unchanged.
                    points.RemoveAt(indexOfPoint);
                    // The rebuilt point gets only the number, point, code and creation time, so
                    // the old Measurement is not passed on.
                    points.Insert(indexOfPoint, new RegisteredPoint(affectedPoint.PointNumber, affectedPoint.Point, affectedPoint.Code, affectedPoint.CreationTime));
                }
            }
        }

        private static bool IsSameName(string name1, string name2)
        {
            // Because the comparison uses the current culture, the same pair of names may compare
            // differently under another culture.
            return string.Equals(name1, name2, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
