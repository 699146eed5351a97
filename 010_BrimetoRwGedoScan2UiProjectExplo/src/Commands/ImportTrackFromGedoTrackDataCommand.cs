/*
 * Imports recorded track data from a .gtd file. The file is loaded, turned into a B-spline track
 * and written in the track stream format to a new file in the project under a unique name. The
 * usual guards apply: an open project, a chosen file, and a non-blank unique name and target path.
 */
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services;
using Brimeto.Rw.IO.GedoRecTrackData;
using Brimeto.Rw.Wpf.Core;
using System.IO;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands
{
    public class ImportTrackFromGedoTrackDataCommand : CommandBase
    {
        public override bool CanExecute(object parameter)
        {

            return AppArmor.Check(AppModule.CommonTrackFormat) ||
                   AppArmor.Check(AppModule.GedoDataEditingModule);
        }

        protected override void DoExecute(object parameter)
        {
            if (GedoScan2Project.Current == null) return;

            if (!Dialogs.OpenFile("GEDO Rec Track Data|*.gtd", out var gtdFileName)) return;
            string fileName = Path.GetFileName(gtdFileName);
            if (fileName == null) return;

            // Loading and conversion run before the name checks, so a failed name lookup discards
            // a track that was already built.
            RecTrackData trackData = RecTrackData.Load(gtdFileName);
            BSplineTrack track = trackData.CreateTrack();

            string uniqueName = TrackService.GetUniqueHeaderFromFilename(fileName);
            if(string.IsNullOrWhiteSpace(uniqueName)) return;

            string projectTrackFilename = TrackService.BuildAbsoluteFilename(uniqueName);
            if(string.IsNullOrWhiteSpace(projectTrackFilename)) return;

            Logger.InfoFormat("Import Track from GEDO Rec Track Data '{0}' to '{1}'", gtdFileName, projectTrackFilename);
            // FileMode.Create replaces an existing file of that name, and the using block closes
            // the stream even if serialization throws.
            using (FileStream fs = new FileStream(projectTrackFilename, FileMode.Create))
            {
                BSplineTrack.ToStream(track, fs);
            }

            Logger.Info("done");
        }
    }
}
