/*
 * Copies the clear route values a user edited in the settings dialog back into the stored clear
 * route setting, then saves it and closes the dialog once the save succeeded. The stored setting
 * holds up to four tracks, found by their OrderNumber of 1 to 4. Tracks 2 to 4 are created from a
 * fallback template when the dialog enables them but the setting has none yet. Every track that
 * now exists is overwritten field by field from the matching dialog track. The whole setting then
 * goes to the base class's SaveSettings.
 */
using System;
using System.Linq;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.DB.Models;
using Brimeto.Rw.GedoScan2.IO;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Export2D;
using Brimeto.Rw.Wpf.Core.Windows;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Export2D.ClearRoute
{
    /// <summary>
    /// Worker command for saving settings
    /// </summary>
    public class SaveClearRouteSettingsCommand : SettingsCommand
     {
        /// <summary>
        /// Supplies both the stored ClearRouteSetting and the four dialog tracks whose values are
        /// copied into it.
        /// </summary>
        private readonly ClearRouteSettingsViewModel _clearRouteSettingsViewModel;

        public SaveClearRouteSettingsCommand(ClearRouteSettingsViewModel clearRouteSettingsViewModel, IExport2DSetting export2DSetting, long exportEntryID, int templateID)

            : base(export2DSetting, exportEntryID, templateID)
        {
            _clearRouteSettingsViewModel = clearRouteSettingsViewModel;
            // Marks these settings as clear route export settings; the ElroNor command sets its
            // own type in the same place.
            ExportType = ExportType.ClearRoute;
            // Connects the command to the view model's validation errors, which CanExecute reads
            // through HasErrors.
            ListenOnValidationErrors(clearRouteSettingsViewModel);
        }

        public override bool CanExecute(object parameter)
        {
            // AppArmor.Check must pass for both 202u and 204u, or the command stays disabled
            // whatever the validation state is.
            if (!AppArmor.Check(202u) || !AppArmor.Check(204u))
                return false;
            return !_clearRouteSettingsViewModel.HasErrors;
        }

        protected override void DoExecute(object parameter)
        {
            // Validation runs again here instead of relying on the state CanExecute last saw. Any
            // error returns early, so nothing is saved and the window stays open.
            _clearRouteSettingsViewModel.ValidateAll();
            if (_clearRouteSettingsViewModel.HasErrors)
                return;

            if (_clearRouteSettingsViewModel != null)
            {
                ClearRouteSetting clearRouteSetting = _clearRouteSettingsViewModel.ClearRouteSetting;

                // Tracks are matched by OrderNumber and not by list position, so a missing number
                // gives null. For example, a setting holding only tracks 1 and 3 yields null for 2
                // and 4.
                ClearRouteTrack clearRouteTrack1 = clearRouteSetting.Tracks.FirstOrDefault(t => t.OrderNumber.Equals(1));
                ClearRouteTrack clearRouteTrack2 = clearRouteSetting.Tracks.FirstOrDefault(t => t.OrderNumber.Equals(2));
                ClearRouteTrack clearRouteTrack3 = clearRouteSetting.Tracks.FirstOrDefault(t => t.OrderNumber.Equals(3));
                ClearRouteTrack clearRouteTrack4 = clearRouteSetting.Tracks.FirstOrDefault(t => t.OrderNumber.Equals(4));

                // A track that is enabled but missing is appended from the fallback template so
                // the dialog values can be written into it below. A track that is disabled and
                // missing stays null and is skipped.
                if (clearRouteTrack2 == null && _clearRouteSettingsViewModel.EnableTrack2)
                {
                    clearRouteTrack2 = TemplateHelper.FallbackClearRouteTrack(2, true);
                    clearRouteSetting.Tracks.Add(clearRouteTrack2);
                }

                if (clearRouteTrack3 == null && _clearRouteSettingsViewModel.EnableTrack3)
                {
                    clearRouteTrack3 = TemplateHelper.FallbackClearRouteTrack(3, true);
                    clearRouteSetting.Tracks.Add(clearRouteTrack3);
                }

                if (clearRouteTrack4 == null && _clearRouteSettingsViewModel.EnableTrack4)
                {
                    clearRouteTrack4 = TemplateHelper.FallbackClearRouteTrack(4, true);
                    clearRouteSetting.Tracks.Add(clearRouteTrack4);
                }

                // Track 1 gets no fallback, so a setting without it keeps none, and SetTrackValues
                // skips it.
                SetTrackValues(clearRouteTrack1, _clearRouteSettingsViewModel.ClearRouteTrack1);
                SetTrackValues(clearRouteTrack2, _clearRouteSettingsViewModel.ClearRouteTrack2);
                SetTrackValues(clearRouteTrack3, _clearRouteSettingsViewModel.ClearRouteTrack3);
                SetTrackValues(clearRouteTrack4, _clearRouteSettingsViewModel.ClearRouteTrack4);

                // Saves the whole setting, including any tracks appended above; a failed save
                // keeps the dialog open with the user's values.
                if (!SaveSettings(clearRouteSetting))
                    return;
            }

            (parameter as System.Windows.Window)?.Close();
        }

        /// <summary>
        /// Copies every editable field onto the existing stored track object, so the instance in
        /// the Tracks list is kept. A null settingsTrack means the track is absent and was not
        /// created, and nothing is copied. dialogTrack is read without a null check, so it must be
        /// set whenever settingsTrack is.
        /// </summary>
        private void SetTrackValues(ClearRouteTrack settingsTrack, ClearRouteTrack dialogTrack)
        {
            if (settingsTrack == null)
                return;

            settingsTrack.IgnoreTrack = dialogTrack.IgnoreTrack;
            settingsTrack.TrackID = dialogTrack.TrackID;
            settingsTrack.Tolerance = dialogTrack.Tolerance;
            settingsTrack.LineSpeed = dialogTrack.LineSpeed;
            settingsTrack.CurveRadius = dialogTrack.CurveRadius;
            settingsTrack.RadiusMinusTen = dialogTrack.RadiusMinusTen;
            settingsTrack.RadiusPlusTen = dialogTrack.RadiusPlusTen;
            settingsTrack.CantMinusTen = dialogTrack.CantMinusTen;
            settingsTrack.CantPlusTen = dialogTrack.CantPlusTen;
            settingsTrack.VerticalRadius = dialogTrack.VerticalRadius;
            settingsTrack.LeftRail = dialogTrack.LeftRail;
            settingsTrack.RightRail = dialogTrack.RightRail;
        }
    }
}
