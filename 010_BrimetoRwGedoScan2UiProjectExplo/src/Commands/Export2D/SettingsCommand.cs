/*
 * SettingsCommand is the base class for the save commands of the export settings dialogs;
 * subclasses set ExportType and the clearance paths, then pass the edited setting to SaveSettings.
 * SaveSettings first rejects DXF settings that turn on a kind of dimensioning with a non-positive
 * distance. If a tree node was given, the setting goes to the project database; otherwise it is
 * saved as a user template file built from the default template. The database path can point one
 * export entry at the new setting and recompute its clearance profile. For an export group, after
 * a yes/no prompt, it can push the change to every entry of the group.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.DB;
using Brimeto.Rw.GedoScan2.DB.Models;
using Brimeto.Rw.GedoScan2.IO;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Export2D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Utils;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Export2D
{
    public abstract class SettingsCommand : CommandBase
    {
        /// <summary>
        /// The export entry whose SettingsID is pointed at the saved setting; that path runs only
        /// when this value is above zero.
        /// </summary>
        private readonly long _exportEntryID;
        /// <summary>
        /// The tree node being edited; when it is null, the setting is saved as a template file
        /// instead of to the database.
        /// </summary>
        private readonly IExport2DSetting _export2DSetting;
        /// <summary>
        /// A negative value marks a new template, which may not reuse a name that is already
        /// present in the user export directory.
        /// </summary>
        private readonly int _templateID;

        /// <summary>
        /// These clearance paths are handed to the tooltip refresh after a save, and they stay null
        /// unless a subclass sets them.
        /// </summary>
        protected string ClearanceFile { get; init; }
        protected string DynamicClearanceFile { get; init; }
        protected ExportType ExportType { get; init; }

        protected SettingsCommand(IExport2DSetting export2DSetting, long exportEntryID, int templateID)
        {
            _templateID = templateID;
            _exportEntryID = exportEntryID;
            _export2DSetting = export2DSetting;
        }

        protected bool SaveSettings(Setting setting)
        {
            if (ExportType == ExportType.Dxf)
            {
                DxfSetting dxfSetting = (DxfSetting)setting;

                string validationError = string.Empty;
                // Only the first failing check produces a message, because each later check
                // requires validationError to still be empty. For example, radial dimensioning
                // with AngularDistance 0 together with vertical dimensioning with VerticalDistance
                // -1 reports only the angular distance.
                if (dxfSetting.ApplyRadialDimensioning && dxfSetting.AngularDistance <= 0)
                    validationError = Localizer.Get("Profile2D/SaveDxfSettingsError/MessageAngularDistance");

                if (dxfSetting.ApplyVerticalDimensioning && dxfSetting.VerticalDistance <= 0 && string.IsNullOrEmpty(validationError))
                    validationError = Localizer.Get("Profile2D/SaveDxfSettingsError/MessageVerticalDistance");

                if (dxfSetting.ApplyHorizontalDimensioning && dxfSetting.HorizontalDistance <= 0 && string.IsNullOrEmpty(validationError))
                    validationError = Localizer.Get("Profile2D/SaveDxfSettingsError/MessageHorizontalDistance");

                if (dxfSetting.ApplyPerpendicularDimensioning && dxfSetting.PerpendicularDistance <= 0 && string.IsNullOrEmpty(validationError))
                    validationError = Localizer.Get("Profile2D/SaveDxfSettingsError/MessagePerpendicularDistance");


                if(!string.IsNullOrEmpty(validationError))
                {
                    MessageBox.Show(validationError, Localizer.Get("Profile2D/SaveDxfSettingsError/Header"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }

            if (this._export2DSetting != null)
            {
                long exportGroupID = 0;
                // Only a group node yields a group ID; for an entry node the ID stays 0, so the
                // take-over for all entries is skipped.
                if (this._export2DSetting is ExportGroupViewModel exportGroupViewModel)
                    exportGroupID = exportGroupViewModel.ExportGroupID;

                this.SaveToDatabase(setting, exportGroupID);
            }
            else
            {
                if (setting == null)
                    return false;

                // check if template already exists or is active: name can only be given once
                if (TemplateHelper.CheckIfTemplateExists(setting.Description, ProfileService.CommonExportDirectory) ||
                    (TemplateHelper.CheckIfTemplateExists(setting.Description, ProfileService.UserExportDirectory) && this._templateID < 0))
                {
                    MessageBox.Show(Localizer.Get("Profile2D/CreateTemplateError/Message"), Localizer.Get("Profile2D/CreateTemplateError/Header"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                Template defaultTemplate = TemplateHelper.GetDefaultTemplate(this.ExportType, ProfileService.CommonExportDirectory);

                // File.Exists returns false for a null path, so a missing default template also
                // ends up here and the save reports failure.
                if (!File.Exists(defaultTemplate?.File))
                    return false;

                TemplateHelper templateHelper = new TemplateHelper(defaultTemplate.File, this._templateID);
                templateHelper.SaveSettingToTemplateFile(setting, ProfileService.UserExportDirectory);
            }

            return true;
        }

        /// <summary>
        /// Because this method is async void, SaveSettings returns true before the clearance
        /// recomputation awaited here has finished.
        /// </summary>
        private async void SaveToDatabase(Setting setting, long exportGroupID)
        {
            ((ITreeViewItemViewModel)_export2DSetting).IsSelected = false;

            if (setting != null)
            {
                ScanOfficeDatabase.SaveSetting(setting);
                // Whenever the entry ID is above zero, _export2DSetting must be an
                // ExportEntryViewModel, as the casts below require.
                if (this._exportEntryID > 0)
                {
                    ExportEntry exportEntry = ScanOfficeDatabase.GetExportEntryByID(this._exportEntryID);
                    exportEntry.SettingsID = setting.SettingID;
                    ScanOfficeDatabase.SaveExportEntry(exportEntry);

                    this._export2DSetting.SettingsID = setting.SettingID;
                    
                    // The stored clearance profile is deleted before the new one is computed, so
                    // each returned polyline is saved fresh, and a null result leaves the entry
                    // with no profile.
                    ScanOfficeDatabase.RemoveClearanceProfile(exportEntry.ExportEntryID);
                    List<OxyPlot.Annotations.PolylineAnnotation> annotations = await ClearanceHelper.CreateClearance(exportEntry, ((ExportEntryViewModel)this._export2DSetting).GetSection());
                    if (annotations != null)
                    {
                        foreach (OxyPlot.Annotations.PolylineAnnotation annotation in annotations)
                        {
                            ClearanceHelper.SaveClearanceProfile(annotation, exportEntry.ExportEntryID);
                        }
                    }

                    ClearanceHelper.SetClearanceProfileToolTip((ExportEntryViewModel)this._export2DSetting, this.ClearanceFile, this.DynamicClearanceFile);
                }
            }

            if (exportGroupID > 0)
                this.TakeOverForAllSubNodes(exportGroupID);

            ((ITreeViewItemViewModel)_export2DSetting).IsSelected = true;
        }

        /// <summary>
        /// A No answer changes nothing. Otherwise, every stored entry of the group except those
        /// with SettingsID below 1 loses its own setting, or for route exports goes through
        /// TakeOverClearRouteSetting, and then has its clearance profile recomputed.
        /// </summary>
        private async void TakeOverForAllSubNodes(long exportGroupID)
        {
            string message = Localizer.Get("Profile2D/TakeOverForAllEntries/Message");
            string header = Localizer.Get("Profile2D/TakeOverForAllEntries/Header");

            if (MessageBox.Show(message, header, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                return;

            foreach (ExportEntry exportEntry in ScanOfficeDatabase.GetExportEntriesForGroup(exportGroupID))
            {
                // Never overwrite a default template 
                if (exportEntry.SettingsID < 1)
                    continue;

                if (ExportType == ExportType.Route)
                    ScanOfficeDatabase.TakeOverClearRouteSetting(exportEntry);
                else
                    SettingsHelper.RemoveSettingFromExportEntry(ExportType, exportEntry);
                

                // remove clearance profile
                ScanOfficeDatabase.RemoveClearanceProfile(exportEntry.ExportEntryID);

                // update the tree view
                ExportEntryViewModel exportEntryViewModel = (ExportEntryViewModel)ProjectExplorerTool.Instance.Exports2DNode.ExportGroups.First(p => p.ExportGroupID.Equals(exportGroupID)).Nodes.First(g => g is ExportEntryViewModel vm && vm.ExportEntryID.Equals(exportEntry.ExportEntryID));

                // The view model looked up above must exist, since First throws otherwise. Its
                // loaded section is reused, and the full section is fetched only when none is in
                // memory.
                if(!exportEntryViewModel.TryGetLoadedSection(out var section))
                    section = await exportEntryViewModel.GetFullSectionAsync();

                // recalculate clearance profile
                List<OxyPlot.Annotations.PolylineAnnotation> annotations = await ClearanceHelper.CreateClearance(exportEntry, section);
                if (annotations != null)
                {
                    foreach (OxyPlot.Annotations.PolylineAnnotation annotation in annotations)
                    {
                        ClearanceHelper.SaveClearanceProfile(annotation, exportEntry.ExportEntryID);
                    }
                }
            }

            // The tree is updated only after the database loop: non-route entries show SettingsID
            // 0 to match the removed settings, and every entry's clearance tooltip is refreshed,
            // including entries the loop skipped.
            ExportGroupViewModel exportGroupViewModel = ProjectExplorerTool.Instance.Exports2DNode.ExportGroups.First(p => p.ExportGroupID.Equals(exportGroupID));
            foreach (ExportEntryViewModel model in exportGroupViewModel.Nodes.OfType<ExportEntryViewModel>())
            {
                // update the tree view
                if (ExportType != ExportType.Route)
                    model.SettingsID = 0;

                ClearanceHelper.SetClearanceProfileToolTip(model, this.ClearanceFile, this.DynamicClearanceFile);
            }
        }
    }
}
