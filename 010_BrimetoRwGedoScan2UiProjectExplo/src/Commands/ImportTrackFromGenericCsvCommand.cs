/*
 * Imports one or more tracks from a CSV or text file through a dialog that works with format
 * descriptions from a shared folder and a per-user folder. The dialog generates the tracks, and
 * each one is saved at the tracks root under its own unique name. An open project and a confirmed
 * dialog are required.
 */
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv;
using System.IO;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.GedoScan2.DB.Logic;
using System.Linq;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands
{
    public class ImportTrackFromGenericCsvCommand : CommandBase
    {
        public override bool CanExecute(object parameter)
        {
            return AppArmor.Check(AppModule.CommonTrackFormat) ||
                   AppArmor.Check(AppModule.GedoDataEditingModule);
        }

        protected override void DoExecute(object parameter)
        {
            if (GedoScan2Project.Current == null) return;

            if (!Dialogs.OpenFile("Text Files|*.csv;*.txt", out var csvFileName)) return;

            // Both format-description folders are a 'CsvFormatDescriptions' subfolder, one under
            // the common application data directory and one under the user's.
            ImportGenericCsvDialog dialog = new ImportGenericCsvDialog(new FileInfo(csvFileName))
            {
                ApplicationCommonDataPath = Path.Combine(Appdata.CommonDirectory, "CsvFormatDescriptions"),
                ApplicationUserDataPath = Path.Combine(Appdata.UserDirectory, "CsvFormatDescriptions")
            };

            if (!(dialog.ShowDialog() ?? false))
            {
                return;
            }

            string name = Path.GetFileNameWithoutExtension(csvFileName);
            Logger.InfoFormat("Starting Track Import from Generic CSV file '{0}'", csvFileName);

            // GenerateTracks is called once with 3.0, and the result is materialized so its length
            // can decide the naming.
            BSplineTrack[] tracks = dialog.GenerateTracks(3.0).ToArray();
            for (int i = 0; i < tracks.Length; i++)
            {
                BSplineTrack track = tracks[i];
                Logger.Info("Success, get a unique name...");
                // A single track is named after the file itself. Several tracks get a 1-based
                // suffix: three tracks from survey.csv become survey_1, survey_2 and survey_3
                // before being made unique.
                string uniqueName = tracks.Length == 1
                    ? TrackService.GetUniqueHeaderFromFilename(csvFileName)
                    : TrackService.GetUniqueHeaderFromFilename($"{name}_{i + 1}");

                // A blank name stops the loop, so tracks already saved remain and the rest are
                // skipped.
                if (string.IsNullOrWhiteSpace(uniqueName)) return;

                Logger.InfoFormat("Saving track to '{0}'", uniqueName);
                TrackService.SaveTrackAtRoot(track, uniqueName);
            }
        }
    }
}
