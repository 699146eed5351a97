/*
 * Copies an existing .track file unchanged into the project's track location under a unique name
 * derived from its filename. Nothing happens without an open project, if the file dialog is
 * cancelled, or if no unique name or target path can be built.
 */
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services;
using Brimeto.Rw.Wpf.Core;
using System.IO;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands
{
    public class ImportTrackFromFileCommand: CommandBase
    {
        public override bool CanExecute(object parameter)
        {
            return AppArmor.Check(AppModule.CommonTrackFormat) ||
                   AppArmor.Check(AppModule.GedoDataEditingModule);
        }

        protected override void DoExecute(object parameter)
        {
            if (GedoScan2Project.Current == null) return;

            if (!Dialogs.OpenFile("GEDO Track Geometry|*.track", out var trackFileName)) return;
            string originalName = Path.GetFileName(trackFileName);
            if (originalName == null) return;

            string uniqueName = TrackService.GetUniqueHeaderFromFilename(originalName);
            if(string.IsNullOrWhiteSpace(uniqueName)) return;

            string projectTrackFilename = TrackService.BuildAbsoluteFilename(uniqueName);
            if(string.IsNullOrWhiteSpace(projectTrackFilename)) return;
            
            Logger.InfoFormat("Import Track from File, copy '{0}' to '{1}'",trackFileName,projectTrackFilename);
            // The file is copied as is; its content is not parsed here.
            File.Copy(trackFileName,projectTrackFilename);
        }
    }
}
