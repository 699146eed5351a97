/*
 * Imports a complete-track CSV file chosen in a dialog, which also supplies minimum distance, unit
 * system, reference gauge, base cant and smoothing option. The file is parsed synchronously into a
 * B-spline track. Any exception while reading or parsing is logged and shown as a localized error
 * message instead of propagating. A created track is saved at the tracks root under a unique name
 * taken from the filename.
 */
using Brimeto.Rw.GedoScan2.IO;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services;
using Brimeto.Rw.IO.Track.Factory;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Windows.ImportOfficeCompleteTrack;
using System;
using System.IO;
using System.Windows;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.GedoScan2.DB.Logic;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands
{
    public class ImportTrackFromOfficeCompleteTrack : CommandBase
    {
        public override bool CanExecute(object parameter)
        {
            return AppArmor.Check(AppModule.CommonTrackFormat) ||
                   AppArmor.Check(AppModule.GedoDataEditingModule);
        }

        protected override void DoExecute(object parameter)
        {
            if (GedoScan2Project.Current == null) return;

            ImportOfficeCompleteTrackDialog dialog = new ImportOfficeCompleteTrackDialog(Application.Current.MainWindow);
            // The view model is taken before the dialog is shown and is read afterwards for the
            // user's choices.
            ImportOfficeCompleteTrackViewModel vm = dialog.ViewModel;
            if (!(dialog.ShowDialog() ?? false))
            {
                return;
            }

            // The unique name is determined before parsing, so a blank name aborts without reading
            // the file.
            string uniqueName = TrackService.GetUniqueHeaderFromFilename(vm.Filename);
            if (string.IsNullOrWhiteSpace(uniqueName)) return;

            Logger.InfoFormat("Starting Track Import from Office Complete Track '{0}' to '{1}'", vm.Filename, uniqueName);

            BSplineTrack track;

            try
            {

                // The reader is disposed when the using block is left, including when the factory
                // throws.
                using (StreamReader sr = new StreamReader(vm.Filename))
                {
                    track = BSplineTrackFactory.CreateTrackFromCompleteTrack
                    (
                        sr,
                        vm.MinDistance,
                        vm.UnitSystem,
                        vm.ReferenceGauge,
                        vm.BaseCant,
                        vm.SmoothDataPoints
                    );
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to parse complete track csv file", ex);
                string msg = Localizer.Get("CompleteTrackImportException/FormattedMessage", vm.Filename);
                string title = Localizer.Get("CompleteTrackImportException/Title");
                Dialogs.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // A null result is only logged; unlike a parse exception, it shows nothing to the
            // user.
            if (track == null)
            {
                Logger.Error("returned track is null");
                return;
            }

            TrackService.SaveTrackAtRoot(track, uniqueName);
        }
    }
}
