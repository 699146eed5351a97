/*
 * Copies the profile entries selected in the project tree into an export group, or only creates a
 * new group from a template, and mirrors every change in the export tree. The asynchronous copy
 * first settles one target group ID (given, picked from the list, or created by name on the first
 * profile) and then reuses it for every later profile. For each profile it saves an export entry
 * with group settings, clearance polylines, hull polylines and copied deactivated regions.
 * Changing the export type reloads the template list through the property setter. Entries in
 * ClearRoute groups also get their own per-track setting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.Utils.Progress;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Core.ScanPointsVectorization;
using Brimeto.Rw.GedoScan2.DB;
using Brimeto.Rw.GedoScan2.DB.ComplexTypes;
using Brimeto.Rw.GedoScan2.DB.Logic;
using Brimeto.Rw.GedoScan2.DB.Models;
using Brimeto.Rw.GedoScan2.IO;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Core.Services;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Export2D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Profiles2D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Utils;
using Brimeto.Rw.OxyPlotExtensions.Annotations;
using Brimeto.Rw.TGL.Transforms;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.ViewModels.ObservableFiles;
using FluentValidation;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using OxyPlot;
using OxyPlot.Annotations;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Export2D
{
    /// <summary>
    /// This class is the main ViewModel for the <see cref="CopyToExportGroupWindow"/>
    /// </summary>
    public class CopyToExportGroupViewModel : ValidatableViewModelBase<CopyToExportGroupViewModel>
    {
        private static readonly ILog Logger = LogManager.GetLogger("CopyToExportGroupViewModel");

        /// <summary>
        /// Static list shared by every instance, holding the types that ExportTypes leaves out; the
        /// constructor adds to it.
        /// </summary>
        private static readonly List<ExportType> ExceptionTypes = new List<ExportType>();

        #region Private members

        private ICommand _copyToExportGroupCommand;
        /// <summary>
        /// Dxf is the starting type, so the template list loaded by the constructor for a new group
        /// is the Dxf one.
        /// </summary>
        private ExportType _selectedExportType = ExportType.Dxf;
        private string _exportGroupName;
        private readonly bool _isNew;
        private readonly bool _onlyCreateExportGroup;
        private List<Template> _templates;
        private Template _selectedTemplate;

        #endregion

        #region Properties

        /// <summary>
        /// The type of the selected export group
        /// </summary>
        public ExportType SelectedExportType
        {
            get => _selectedExportType;
            set
            {
                if (value == _selectedExportType) return;
                _selectedExportType = value;
                OnPropertyChanged(nameof(SelectedExportType));

                // Every real change of type reloads Templates and resets SelectedTemplate to the
                // first entry of the new list.
                GetTemplates();
            }
        }

        /// <summary>
        /// Available profile export types prepared for ExportTypeComboBox.ItemsSource in CopyToExportGroupWindow.xaml
        /// </summary>
        public static List<ExportType> ExportTypes => ((ExportType[])Enum.GetValues(typeof(ExportType)))
            .Cast<ExportType>()
            .Except(ExceptionTypes)
            .ToList();

        /// <summary>
        /// The selected template for the selected export group type
        /// </summary>
        public Template SelectedTemplate
        {
            get => _selectedTemplate;
            set
            {
                if (Equals(value, _selectedTemplate)) return;
                _selectedTemplate = value;
                OnPropertyChanged(nameof(SelectedTemplate));
            }
        }

        /// <summary>
        /// The templates for the selected export group type
        /// </summary>
        public List<Template> Templates
        {
            get => _templates;
            private set
            {
                if (Equals(value, _templates)) return;
                _templates = value;
                OnPropertyChanged(nameof(Templates));
            }
        }

        /// <summary>
        /// The selected ExportGroup for the group selection
        /// </summary>
        public ExportGroup SelectedExportGroup { get; set; }

        /// <summary>
        /// All existing ExportGroups
        /// </summary>
        public List<ExportGroup> ExportGroups { get; private set; } = new List<ExportGroup>();

        /// <summary>
        /// The export group name for a new group
        /// </summary>
        public string ExportGroupName
        {
            get => _exportGroupName;
            set
            {
                if (_exportGroupName == value)
                    return;

                _exportGroupName = value;
                OnPropertyChanged(nameof(ExportGroupName));
            }
        }

        /// <summary>
        /// <see cref="CopyToExportGroupViewModel"/> constructor
        /// </summary>
        /// <param name="isNew">Identifies if the new ExportGroupName tb should be visible</param>
        /// <param name="onlyCreateExportGroup">Defines whether only a new export group should be created</param>
        public CopyToExportGroupViewModel(bool isNew = false, bool onlyCreateExportGroup = false)
        {
            // Passed on to the command when it is created, as well as choosing below whether
            // groups or templates are loaded.
            _isNew = isNew;
            _onlyCreateExportGroup = onlyCreateExportGroup;
            // None is always hidden, and each of the next three types is hidden when its
            // AppArmor.Check call returns false; GetExportGroups filters existing groups by the
            // same checks.
            ExceptionTypes.Add(ExportType.None);

            if (!AppArmor.Check(203))
                ExceptionTypes.Add(ExportType.WinLue);
            if (!AppArmor.Check(206))
                ExceptionTypes.Add(ExportType.Analysis3D);
            if (!AppArmor.Check(204))
                ExceptionTypes.Add(ExportType.ClearRouteProject);
            

            // An existing group is chosen from a list, so only that list is needed; a new group is
            // built from a template, so only templates are loaded.
            if (!isNew)
                GetExportGroups();
            else
                GetTemplates();
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Copies from one export group to another
        /// </summary>
        public async Task CopyToExportGroupAsync(long exportGroupID)
        {
            // Zero means the target group is not known yet; CopyToExportGroup then looks it up or
            // creates it by name.
            long newExportGroupID = 0;
            string exportGroupName = string.Empty;
            Template exportTemplate;

            // no export group name is provided but id is already given
            if (exportGroupID > 0)
            {
                newExportGroupID = exportGroupID;
                exportTemplate = null;
            }
            // if not, check if a new export group has to be created
            else
            {
                exportTemplate = SelectedTemplate;

                // the group already exists
                if (SelectedExportGroup != null)
                    newExportGroupID = SelectedExportGroup.ExportGroupID;
                else
                {
                    // The chosen template object takes the new group name, so it is renamed in
                    // place rather than copied.
                    exportTemplate.Name = ExportGroupName;
                    exportGroupName = ExportGroupName;
                }
            }

            // In create-only mode no profile is touched; the group's ID returned by
            // CreateExportGroup is not used here.
            if (_onlyCreateExportGroup)
            {
                CreateExportGroup(exportGroupName, exportTemplate);
                return;
            }

            // The selection may come from whole selected profile groups or from single selected
            // entries (see GetSelectedProfileNodes); an empty result skips the loop.
            ProfileEntryViewModel[] selectedItems = GetSelectedProfileNodes();
            if (selectedItems == null)
                return;

            // Two stages per profile, one begun at the top of each pass and one after the tree
            // update, so three profiles give six stages; the handler passed in ignores the values
            // it receives.
            var multiProgress = new MultiStageProgress(b => { }, selectedItems.Length * 2);
            Logger.Info("Start copying files to export group..");

            foreach (ProfileEntryViewModel selectedProfileEntry in selectedItems)
            {
                multiProgress.BeginNextStage();

                // An already loaded section is reused, and the full section is loaded only when
                // none is held.
                selectedProfileEntry.TryGetLoadedSection(out ScanSection section);
                if (section == null)
                {
                    section = await selectedProfileEntry.GetFullSectionAsync(null, CancellationToken.None);
                }

                ProfileEntry profileEntry = ScanOfficeDatabase.GetProfileEntryByID(selectedProfileEntry.ProfileEntryID);

                if (profileEntry == null)
                {
                    Logger.Error($"No profile entry found for profile entry id {selectedProfileEntry.ProfileEntryID}");
                    continue;
                }

                // On the first profile with no known group, this call looks up or creates the
                // group by name and the entry carries the resulting group ID.
                ExportEntry exportEntry = CopyToExportGroup(selectedProfileEntry.ProfileEntryID, newExportGroupID, exportGroupName, exportTemplate, profileEntry.SectionMetaData.MeasurementDate, section);
                if (exportEntry == null)
                {
                    Logger.Error($"No export entry created for profile entry id {selectedProfileEntry.ProfileEntryID}");
                    continue;
                }

                // Keeps the group ID from the first saved entry, so later profiles go into the
                // same group without another name lookup.
                if (newExportGroupID == 0)
                    newExportGroupID = exportEntry.ExportGroupID;

                // Clears clearance profiles already stored under this entry ID before the new
                // outlines from CreateClearance are saved, so they are not stored twice.
                ScanOfficeDatabase.RemoveClearanceProfile(exportEntry.ExportEntryID);

                var clearanceAnnotations = await ClearanceHelper.CreateClearance(exportEntry, section);
                foreach (PolylineAnnotation annotation in clearanceAnnotations)
                    ClearanceHelper.SaveClearanceProfile(annotation, exportEntry.ExportEntryID);

                // Hull lines are built from the section's own points, filtered by the profile's
                // deactivated regions, using the vectorization factor and algorithm from the app
                // settings.
                await CreateHullAnnotationAsync(selectedProfileEntry.ProfileEntryID, exportEntry.ExportEntryID,
                    AppSettings.Default.VectorizationFactor, AppSettings.Default.VectorizationAlgorithm,
                    section.Points, multiProgress);

                CopyDeactivatedRegions(exportEntry.ProfileEntryID, exportEntry.ExportEntryID);

                UpdateTree(newExportGroupID, (ExportType)exportEntry.ExportGroup.Type, profileEntry, exportEntry);
                multiProgress.BeginNextStage();
                // Drops the reference to the section before the next profile is loaded.
                section = null;
            }
        }

        /// <summary>
        /// Reads every deactivated region of the profile entry (entry type 1 with a profile entry
        /// ID) and saves it again with entry type 2 and the export entry ID as owner.
        /// </summary>
        private void CopyDeactivatedRegions(long profileEntryID, long exportEntryID)
        {
            foreach (DeactivatedRegion deactivatedRegion in ScanOfficeDatabase.GetDeactivatedRegions(1, profileEntryID))
            {
                // The IDs of the region and of all its points are zeroed before saving, so the
                // saved records carry no ID from the profile entry's regions.
                foreach (DeactivatedRegionsPoint deactivatedRegionsPoint in deactivatedRegion.DeactivatedRegionsPoints)
                    deactivatedRegionsPoint.DeactivatedRegionsPointID = 0;
                deactivatedRegion.DeactivatedRegionID = 0;
                deactivatedRegion.EntryType = 2;
                deactivatedRegion.EntryID = exportEntryID;
                ScanOfficeDatabase.SavedDeactivatedRegion(deactivatedRegion);
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Builds hull polylines from the section points and saves each one as a polyline of the
        /// export entry; profile and export entry IDs both go in because regions are read from the
        /// first and lines saved to the second.
        /// </summary>
        private static async Task CreateHullAnnotationAsync(long profileEntryID, long exportEntryID,
                    double vectorizationFactor, VectorizationAlgorithm vectorizationAlgorithm,
                    ScanSectionPoint[] scanSectionsPoints, MultiStageProgress multiProgress)
        {
            Logger.Info("Start creating hull...");

            CancellationToken ct = CancellationToken.None;

            // The factor of the distance unit that is displayed for meters scales the vectorized
            // points and goes to the polyline helper as well.
            Unit distanceUnit = UnitsManager
                .GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.Meter)
                .Unit;
            double unitFactor = distanceUnit.ConversionFactor();

            // The point conversion runs on the thread pool; ConfigureAwait(true) continues on the
            // calling context for the database saves that follow.
            List<Point2D> points = await Task.Run(() =>
                scanSectionsPoints.Select(s => new Point2D(s.Lateral, s.Height)).ToList(), ct).ConfigureAwait(true);
            points = GetPointsForHull(profileEntryID, points);
            GedoScanOfficePolyLineAnnotation[] clearances =
                await CalculateVectorizationAsync(points, vectorizationFactor, vectorizationAlgorithm, unitFactor,
                    multiProgress, ct);

            OxyPlotCoordinateSystem oxyPlotCoordinateSystem = AppSettings.Default.OxyPlotCoordinateSystem;

            foreach (GedoScanOfficePolyLineAnnotation annotation in clearances)
            {
                // The points are copied into a new list because ThinOutPoints removes items from
                // the list it is given.
                List<Point2D> clearancePoints = annotation.Points
                    .Select(h => new Point2D(h.X, h.Y)).ToList();

                // A line with fewer than two points is skipped and not saved.
                if (clearancePoints.Count < 2)
                    continue;

                List<Point2D> usedClearancePoints = ThinOutPoints(clearancePoints);
                PolyLineAnnotation polyLine = PolyLineHelper.CreatePolyLineAnnotation(exportEntryID, usedClearancePoints, oxyPlotCoordinateSystem, 0, "Additional Poly Lines", unitFactor);
                ScanOfficeDatabase.SavePolyLine(polyLine);
            }
        }

        /// <summary>
        /// Each region acts through the bounding box of its points, not its exact outline, and
        /// regions are applied one after another to the result of the previous one.
        /// </summary>
        private static List<Point2D> GetPointsForHull(long profileEntryID, List<Point2D> points)
        {
            List<DeactivatedRegion> deactivatedRegions = ScanOfficeDatabase.GetDeactivatedRegions(1, profileEntryID);
            foreach (DeactivatedRegion deactivatedRegion in deactivatedRegions)
            {
                DeactivatedRegionsPoint[] coordinates = deactivatedRegion.DeactivatedRegionsPoints.ToArray();
                double xMin = coordinates.Min(p => p.DbCoordinate.X);
                double xMax = coordinates.Max(p => p.DbCoordinate.X);
                double yMin = coordinates.Min(p => p.DbCoordinate.Y);
                double yMax = coordinates.Max(p => p.DbCoordinate.Y);
                switch (deactivatedRegion.Type)
                {
                    // Remove the points inside the region
                    case 1:
                        // A point lying exactly on the box edge counts as inside and is removed;
                        // with x from 1 to 2, (1, 1) is dropped because 1 is neither below 1 nor
                        // above 2.
                        points = points.Where(p => p.X < xMin || p.X > xMax || p.Y < yMin || p.Y > yMax).ToList();
                        break;

                    // Keep only the points inside the region
                    case 2:
                        // Here the bounds are strict, so a point on the edge is dropped too: (1,
                        // 1) fails X > 1. Two such regions in a row keep only points inside both
                        // boxes.
                        points = points.Where(p => p.X > xMin && p.X < xMax && p.Y > yMin && p.Y < yMax).ToList();
                        break;

                    // If type is not known, do not filter out anything
                    default:
                        break;
                }
            }

            return points;
        }

        /// <summary>
        /// Works on the given list in place and returns that same list. The first point and the
        /// last two points are never removed, since the index removed is at most Count - 3.
        /// </summary>
        private static List<Point2D> ThinOutPoints(List<Point2D> points)
        {
            // Looks at three points in a row and removes the middle one when the distance
            // Line2D.Distance reports for it against its two neighbours is below the straightness
            // threshold from the settings.
            for (int i = 0; i < points.Count - 3; i++)
            {
                Point2D currentPoint = points[i];
                Point2D targetPoint = points[i + 1];
                Point2D nextPoint = points[i + 2];

                if (Line2D.Distance(currentPoint, nextPoint, targetPoint) < AppSettings.Default.VectorizationStraightPolyLineThreshold)
                {
                    points.RemoveAt(i + 1);
                    // After a removal the same start index is tested again, now with the next
                    // point as the middle one, so long straight runs shrink to their ends; at
                    // index 0 the decrement gives -1 and the loop increment brings it back to 0.
                    i--;
                }
            }

            return points;
        }

        /// <summary>
        /// Loads every export group, removes those whose type the AppArmor checks do not allow (the
        /// same checks as in the constructor), and preselects the first one left.
        /// </summary>
        private void GetExportGroups()
        {
            ExportGroups = ScanOfficeDatabase.GetExportGroups().ToList();

            if (!AppArmor.Check(203))
                ExportGroups = ExportGroups.Where(e => e.Type != (int)ExportType.WinLue).ToList();
            if (!AppArmor.Check(206))
                ExportGroups = ExportGroups.Where(e => e.Type != (int)ExportType.Analysis3D).ToList();
            if (!AppArmor.Check(204))
                ExportGroups = ExportGroups.Where(e => e.Type != (int)ExportType.ClearRouteProject).ToList();

            if (ExportGroups.Count > 0)
                SelectedExportGroup = ExportGroups[0];
        }

        /// <summary>
        /// The default template of the selected type comes first, when found, followed by the user
        /// templates of that type from the user export directory.
        /// </summary>
        private void GetTemplates()
        {
            var standardTemplate = TemplateHelper.GetDefaultTemplate(SelectedExportType, ProfileService.CommonExportDirectory);
            List<Template> templates = new List<Template>();

            if (standardTemplate == null)
                Logger.Error("Standard template is missing");
            else
                templates.Add(standardTemplate);


            List<Template> userTemplates = TemplateHelper.GetTemplates(ProfileService.UserExportDirectory,
                null, null, SelectedExportType);

            templates.AddRange(userTemplates);

            Templates = templates;

            // Resets the selection to the first template of the fresh list, which is the default
            // template whenever one was found.
            SelectedTemplate = Templates.FirstOrDefault();
        }

        /// <summary>
        /// Selected profile groups take priority: if any group is selected, all of its entries are
        /// returned, selected or not. Only when no group is selected are the single selected
        /// entries gathered from all groups. Without a project explorer an empty array is returned.
        /// </summary>
        private static ProfileEntryViewModel[] GetSelectedProfileNodes()
        {
            var projExplorer = ProjectExplorerTool.Instance;
            if (projExplorer == null)
                return Array.Empty<ProfileEntryViewModel>();

            ProfileEntryViewModel[] profiles;
            if (projExplorer.Profiles2DNode.ProfileGroups.FirstOrDefault(g => g.IsSelected) != null)
            {
                profiles = projExplorer.Profiles2DNode.ProfileGroups.Where(g => g.IsSelected)
                    .SelectMany(p => p.ProfileEntries).ToArray();
            }
            else
            {
                profiles = projExplorer.Profiles2DNode.ProfileGroups.SelectMany(p => p.ProfileEntries)
                                           .Where(w => w.IsSelected).ToArray();
            }
            return profiles;
        }

        /// <summary>
        /// Resolves the target group, completes and saves its settings, and saves a new export
        /// entry linking the profile entry to the group; a ClearRoute entry also gets its own
        /// setting.
        /// </summary>
        private ExportEntry CopyToExportGroup(long profileEntryID, long exportGroupID,
            string exportGroupName, Template exportTemplate, DateTime measurementDate, ScanSection scanSection)
        {
            if (exportGroupID == 0)
            {
                // A group that already has this name is reused; only when none is found is a new
                // one created from the template.
                ExportGroup exportGroup = ScanOfficeDatabase.GetExportGroupByName(exportGroupName);
                exportGroupID = exportGroup != null ? exportGroup.ExportGroupID : CreateExportGroup(exportGroupName,
                    exportTemplate);
            }

            ExportGroup group = ScanOfficeDatabase.GetExportGroupByID(exportGroupID);
            // Takes the type from the stored group rather than the dialog; when it differs, the
            // setter also reloads Templates.
            SelectedExportType = (ExportType)group.Type;

            // A profile without a measurement date gets the current time instead.
            if (measurementDate == DateTime.MinValue)
                measurementDate = DateTime.Now;

            Logger.Info($"Get dxf settings for export group with id {exportGroupID} and default measurement date {measurementDate}");
            Setting groupSetting = SettingsHelper.GetSettingFromGroup(SelectedExportType, exportGroupID);

            switch (SelectedExportType)
            {
                case ExportType.Dxf:
                    var dxfSetting = (DxfSetting)groupSetting;
                    // Only dates not yet set are filled, so the first profile copied into a group
                    // fixes the group's measurement date.
                    dxfSetting.MeasurementDate ??= measurementDate;
                    break;
                case ExportType.WinLue:
                    var winlueSetting = (WinLueSetting)groupSetting;
                    // The WinLue capture date is the time of the first copy into the group; later
                    // copies keep it.
                    winlueSetting.CaptureDate ??= DateTime.Now;
                    winlueSetting.MeasurementDate ??= measurementDate;
                    break;
            }

            ScanOfficeDatabase.SaveSetting(groupSetting);

            var exportEntry = new ExportEntry
            {
                ProfileEntryID = profileEntryID,
                ExportGroupID = exportGroupID
            };
            // Only ClearRoute entries get their own setting ID here; for other types the entry
            // keeps the default SettingsID.
            if (SelectedExportType == ExportType.ClearRouteProject)
            {
                exportEntry.SettingsID = SaveClearRouteEntrySetting((ClearRouteSetting)groupSetting, scanSection);
            }

            ScanOfficeDatabase.SaveExportEntry(exportEntry);

            return exportEntry;
        }

        /// <summary>
        /// Returns 0 without creating anything when the name is already taken, after showing a
        /// message; otherwise saves settings and the group, adds its node to the export tree, and
        /// returns the new ID.
        /// </summary>
        private static long CreateExportGroup(string exportGroupName, Template exportTemplate)
        {
            if (ScanOfficeDatabase.ExistsExportGroup(exportGroupName))
            {
                Logger.Info($"Export group '{exportGroupName}' already exits");

                MessageBox.Show(Localizer.Get("ExportGroupAlreadyExistsDialog/Message", exportGroupName),
                                Localizer.Get("ExportGroupAlreadyExistsDialog/Header"),
                                MessageBoxButton.OK, MessageBoxImage.Information);
                return 0;
            }

            // Settings are saved before the group so the group can reference their ID.
            long settingsID = CreateSettings(exportTemplate);

            var exportGroup = new ExportGroup
            {
                Name = exportGroupName,
                Type = (int)exportTemplate.ExportType,
                SettingsID = settingsID
            };
            ScanOfficeDatabase.SaveExportGroup(exportGroup);
            // The node is added right after the save and uses the group ID read back from the
            // saved object.
            ProjectExplorerTool.Instance.Exports2DNode.Add(new ExportGroupViewModel(exportGroup.ExportGroupID,
                exportGroupName, exportTemplate.ExportType, exportGroup.SettingsID));

            return exportGroup.ExportGroupID;
        }

        /// <summary>
        /// Starts from the fallback settings of the template's type and replaces them with the
        /// template file's settings when that file exists, passing the file name of the clearance
        /// profile named like the configured collision shape, which may be null.
        /// </summary>
        private static long CreateSettings(Template exportTemplate)
        {
            Setting setting = TemplateHelper.FallbackSettings(exportTemplate.ExportType);
            if (File.Exists(exportTemplate.File))
            {
                var fh = new TemplateHelper(exportTemplate.File, 0);
                IClearanceProfile clearanceProfile = ProfileService.EnumerateProfiles().FirstOrDefault(p => p.Name.Equals(AppSettings.Default.CollisionShape));
                setting = fh.GetSetting(ProfileService.CommonExportDirectory, clearanceProfile?.Filename);
            }

            // A WinLue setting is linked to the first track file that is loaded and has metadata;
            // the track is left null when there is none.
            if (exportTemplate.ExportType == ExportType.WinLue)
            {
                var track = ProjectExplorerTool.Instance?.TracksRootNode.TrackFiles
                    .FirstOrDefault(w => w.FileContentStatus == FileContentStatus.Loaded && w.Track != null && w.Track.Metadata.HasMetadata);
                ((WinLueSetting)setting).Track = track?.FullPath;
            }

            ScanOfficeDatabase.SaveSetting(setting);
            return setting.SettingID;
        }

        /// <summary>
        /// Adds a node for the new export entry under its group node and sets the node's clearance
        /// tooltip from the entry's settings.
        /// </summary>
        private static void UpdateTree(long exportGroupID, ExportType exportType, ProfileEntry profileEntry, ExportEntry exportEntry)
        {
            string profilePath = Path.Combine(GedoScan2Project.Current.ProfilesDirectory, profileEntry.SectionFile);
            int numberofExportEntries = ScanOfficeDatabase.GetAmountOfExistingExportEntries(exportGroupID, profileEntry.ProfileEntryID);
            string exportEntryName = Path.GetFileNameWithoutExtension(profileEntry.SectionFile);

            // Repeated copies of one profile get a numbered name: a count of 3 gives "name_2",
            // while a count of 1 keeps the plain file name.
            if (numberofExportEntries > 1)
                exportEntryName += "_" + (--numberofExportEntries);

            string path2DClearance = string.Empty;
            string path2DDynamicClearance = string.Empty;
            // The setting is looked up by the entry's own SettingsID, which only ClearRoute
            // entries set in CopyToExportGroup.
            Setting setting = SettingsHelper.GetSettingByID(exportType, exportEntry.SettingsID);
            ExportGroupViewModel parentNode = ProjectExplorerTool.Instance.Exports2DNode.ExportGroups.First(p => p.ExportGroupID.Equals(exportGroupID));
            var exportEntryNodeVm = new ExportEntryViewModel(exportEntryName, profilePath, exportEntry.ExportEntryID, exportType, exportEntry.SettingsID, parentNode);
            switch (exportType)
            {
                case ExportType.Dxf:
                    var dxfSetting = (DxfSetting)setting;
                    // The cast gives null when no setting was found, in which case both clearance
                    // paths stay empty.
                    if (dxfSetting != null)
                    {
                        path2DClearance = dxfSetting.ClearanceFile;
                        path2DDynamicClearance = dxfSetting.DynamicClearanceFile;
                    }
                    break;
                case ExportType.WinLue:
                    // WinLue nodes take their clearance path from the node itself; there is no
                    // dynamic clearance for them.
                    path2DClearance = exportEntryNodeVm.ClearanceProfile;
                    break;
            }
            ClearanceHelper.SetClearanceProfileToolTip(exportEntryNodeVm, path2DClearance, path2DDynamicClearance);
            parentNode.Add(exportEntryNodeVm);
        }

        #endregion
        /// <summary>
        /// Created on first access and then reused, so the command is bound to this view model and
        /// its isNew flag once.
        /// </summary>
        public ICommand CopyToExportGroupCommand =>
            _copyToExportGroupCommand ?? (_copyToExportGroupCommand = new CopyToExportGroupCommand(this, _isNew));

        protected override IValidator<CopyToExportGroupViewModel> Validator()
        {
            var validator = new InlineValidator<CopyToExportGroupViewModel>();
            // The only rule: a name must be entered; it is applied to ExportGroupName whatever the
            // dialog mode.
            validator.RuleFor(vm => vm.ExportGroupName).NotEmpty();
            return validator;
        }

        #region Clearance helpers
        /// <summary>
        /// The ray tracing setting selects the angular vectorizer with distance, resolution and
        /// separation from the settings; every other value uses the Delaunay concave hull with the
        /// given factor.
        /// </summary>
        private static async Task<GedoScanOfficePolyLineAnnotation[]> CalculateVectorizationAsync(
            IReadOnlyList<Point2D> points, double vectorizationFactor,
            VectorizationAlgorithm algorithm, double scale,
            IProgress<int> progressCallback, CancellationToken ct)
        {
            IScanPointVectorization vectorization;

            if (algorithm == VectorizationAlgorithm.RayTracing)
            {
                vectorization = new AngularVectorization(
                        AppSettings.Default.VectorizationMaxDistance,
                        AppSettings.Default.VectorizationAngularResolution,
                        AppSettings.Default.VectorizationPolyLineSeparationDistance);
            }
            else
            {
                vectorization = new DelaunayConcaveHullVectorization(vectorizationFactor);
            }

            var clearanceShapes = await vectorization.CreatePolyLinesAsync(points, progressCallback, ct);

            // A cancelled run returns no lines instead of converting partial results.
            if (ct.IsCancellationRequested)
                return Array.Empty<GedoScanOfficePolyLineAnnotation>();


            // Convert to OxyPlot format:
            var retval = new GedoScanOfficePolyLineAnnotation[clearanceShapes.Count];
            for (int i = 0; i < clearanceShapes.Count; ++i)
                retval[i] = ToOxyPlotAnnotation(clearanceShapes[i], scale);

            return retval;
        }

        /// <summary>
        /// Both coordinates of every point are multiplied by the scale, so with a factor of 1000 a
        /// point (1.2, 0.5) becomes (1200, 500).
        /// </summary>
        private static GedoScanOfficePolyLineAnnotation ToOxyPlotAnnotation(IPolyLine2D shape, double scale)
        {
            ArgumentNullException.ThrowIfNull(shape, nameof(shape));

            var annotation = new GedoScanOfficePolyLineAnnotation();
            // Reserving the point count up front avoids growing the list while points are added.
            annotation.Points.Capacity = shape.PointCount;

            IEnumerable<DataPoint> dataPoints = shape.Points.Select(p => new DataPoint(p.X * scale, p.Y * scale));
            annotation.Points.AddRange(dataPoints);

            return annotation;
        }

        #endregion Clearance helpers

        /// <summary>
        /// Builds a setting for one ClearRoute entry: descriptive fields are copied from the group
        /// setting, while distance, tracks and coordinates come from the section itself. Returns
        /// the ID of the saved setting.
        /// </summary>
        private long SaveClearRouteEntrySetting(ClearRouteSetting groupSetting, ScanSection scanSection)
        {
            // Distance is the global station divided by 1000 and rounded to six decimals, so
            // 12345.678 becomes 12.345678.
            var entrySetting = new ClearRouteSetting
            {
                SystemKeyID = groupSetting.SystemKeyID,
                CaptureMethod = groupSetting.CaptureMethod,
                CustomerID = groupSetting.CustomerID,
                Description = groupSetting.Description,
                Distance = Math.Round(scanSection.TrackInfo.GlobalStation.Value / 1000, 6),
                EngineersLineReference = groupSetting.EngineersLineReference,
                FileExtension = groupSetting.FileExtension,
                Keywords = groupSetting.Keywords,
                MeasurementDate = groupSetting.MeasurementDate,
                Name = groupSetting.Name,
                UniqueSystemID = groupSetting.UniqueSystemID,
                TrackStructureID = groupSetting.TrackStructureID,
                StructureCategory = groupSetting.StructureCategory,
                StructureSubCategory = groupSetting.StructureSubCategory
            };
            
            var mainTrackInfo = scanSection.TrackInfo;
            // The scanned track is both the track measured and the reference track, and it always
            // gets order number 1.
            var mainTrack = GetClearRouteTrack(mainTrackInfo, scanSection.Track, scanSection.Track, 1);
            
            entrySetting.Tracks.Add(mainTrack);

            if (scanSection.SideTracks.Length > 0)
            {
                // Side tracks are cut with the plane through the main track center facing forward,
                // so each side track is described at the same cross-section.
                var plane = new Plane3D(mainTrackInfo.TrackCenter, mainTrackInfo.DirectionForward);
                for (var i = 0; i < scanSection.SideTracks.Length; i++)
                {
                    if (scanSection.SideTracks[i].TryIntersect(plane, RailReferencePoint.InnerEdgeTop,
                        out var trackInfo))
                    {
                        // Order numbers follow the side-track index, not the number found: if side
                        // track 0 misses the plane and side track 1 hits it, that track gets
                        // number 3.
                        var track = GetClearRouteTrack(trackInfo, scanSection.SideTracks[i], scanSection.Track, i + 2);
                        entrySetting.Tracks.Add(track);
                    }
                }
            }

            var geodeticCoordinateSystem = ServiceLocator.Services.GetRequiredService<IGeodeticCoordinateSystem>();
            // Latitude and longitude are set only when a coordinate system is active and the
            // grid-to-global transform of the track center succeeds; otherwise they stay unset.
            if (geodeticCoordinateSystem?.ActiveCoordinateSystem != null)
            {
                var transformer = geodeticCoordinateSystem.CreateTransformer();
                var input = new GeodeticCoordinateENE(mainTrackInfo.TrackCenter.X, mainTrackInfo.TrackCenter.Y,
                    mainTrackInfo.TrackCenter.Z);
                GeodeticReturnCode transformResult = transformer.TryGridToGlobal(input, out GeodeticCoordinateLLH coordinateWGS84);
                if (transformResult.IsSuccess)
                {
                    entrySetting.Latitude = coordinateWGS84.LatitudeDegree;
                    entrySetting.Longitude = coordinateWGS84.LongitudeDegree;
                }

            }

            ScanOfficeDatabase.SaveSetting(entrySetting);
                
            return entrySetting.SettingID;
        }

        /// <summary>
        /// Fills a ClearRoute track with rail offsets, radii at the station and 10 to either side,
        /// cants at both sides, and a line speed fixed at 80.
        /// </summary>
        private ClearRouteTrack GetClearRouteTrack(ITrackInfo trackInfo, BSplineTrack track, BSplineTrack mainTrack, int orderNumber)
        {
            double vertLeft = 0;
            double horLeft = 0;
            double vertRight = 0;
            double horRight = 0;
            var leftRail = trackInfo.LeftRailAtInnerEdge;
            var rightRail = trackInfo.RightRailAtInnerEdge;
            // Both rails must project onto the main track; if either fails, all four offsets stay
            // 0.
            if (mainTrack.TryProject(true, leftRail, true, out var resultOnMainTrackLeft) &&
                mainTrack.TryProject(true, rightRail, true, out var resultOnMainTrackRight)
                )
            {

                var railLeft = resultOnMainTrackLeft.MeasureOffset(resultOnMainTrackLeft.LeftRailAtInnerEdge, true, false);
                var railRight = resultOnMainTrackRight.MeasureOffset(resultOnMainTrackRight.LeftRailAtInnerEdge, true, false);

                // The offsets are rounded to four decimals before being stored as the rail
                // coordinates.
                vertLeft = Math.Round(railLeft.Height,4);
                horLeft = Math.Round(railLeft.Lateral,4);
                vertRight = Math.Round(railRight.Height,4);
                horRight = Math.Round(railRight.Lateral,4);
            }

            return new ClearRouteTrack
            {
                IgnoreTrack = false,
                OrderNumber = orderNumber,
                LineSpeed = 80,
                CurveRadius = (int)ClearRouteHorizontalRadius(trackInfo.LocalStation, track),
                RadiusMinusTen = (int)ClearRouteHorizontalRadius(trackInfo.LocalStation - 10, track),
                RadiusPlusTen = (int)ClearRouteHorizontalRadius(trackInfo.LocalStation + 10, track),
                CantMinusTen = (int)ClearRouteCant(trackInfo.LocalStation - 10, track),
                CantPlusTen = (int)ClearRouteCant(trackInfo.LocalStation + 10, track),
                VerticalRadius = (int)ClearRouteVerticalRadius(trackInfo.LocalStation, track),
                LeftRail = new DBCoordinate2D(horLeft, vertLeft),
                RightRail = new DBCoordinate2D(horRight, vertRight)
            };
        }

        /// <summary>
        /// Returns 0 when there is no track or the station is NaN. Metadata radii take priority;
        /// only without them is the radius estimated from the backward versine of a chord of 10.
        /// </summary>
        private static double ClearRouteHorizontalRadius(double localChainage, BSplineTrack track)
        {
            if (track == null || double.IsNaN(localChainage))
                return 0;

            if (track.Metadata.TryInterpolateHorizontalRadius(localChainage, out var radiusValue))
                return radiusValue;

            if (!track.TryEvaluateAtLocalStation(localChainage, out var trackInfo))
                return 0;

            TrackChordCalculator chordCalc = new TrackChordCalculator(track, 10, false);
            if (!chordCalc.TryGetVersines(trackInfo.TrackCenter, TrackChordPosition.Backward,
                    out var versines))
            {
                return 0;
            }

            // The sagitta radius is negated; a versine of 0.0125 on the chord of 10 gives about
            // 1000, stored as -1000, while straight or nearly straight track gives 0.
            radiusValue = -RadiusFromChordSagitta(versines.Horizontal, 10, 50000);
            return radiusValue;
        }


        /// <summary>
        /// Mirrors the horizontal case with the vertical versine at the top chord position; both
        /// the metadata value and the estimate are negated, but NaN stations are not checked here.
        /// </summary>
        private static double ClearRouteVerticalRadius(double localChainage, BSplineTrack track)
        {
            if (track == null)
                return 0;

            if (track.Metadata.TryGetVerticalRadius(localChainage, out double radiusValue))
                return -radiusValue;

            if (!track.TryEvaluateAtLocalStation(localChainage, out var trackInfo))
                return 0;

            TrackChordCalculator chordCalc = new TrackChordCalculator(track, 10, false);
            if (!chordCalc.TryGetVersines(trackInfo.TrackCenter, TrackChordPosition.Top,
                    out var versines))
            {
                return 0;
            }

            radiusValue = -RadiusFromChordSagitta(versines.Vertical, 10, 50000);

            return radiusValue;
        }

        /// <summary>
        /// Evaluates the track at a local station and returns the signed cant times -1000, so a
        /// signed cant of 0.1 gives -100; returns 0 when there is no track or evaluation fails.
        /// </summary>
        private static double ClearRouteCant(double localStation, BSplineTrack track)
        {
            if (track == null)
                return 0;

            if (!track.TryEvaluateAtLocalStation(localStation, out var trackInfo))
                return 0;

            return -trackInfo.GetSignedCant() * 1000;
        }
        
        /// <summary>
        /// Circle radius from sagitta h over chord s: r = (4h² + s²) / (8h). With h = 0.0125 and s
        /// = 10, r = 100.000625 / 0.1 ≈ 1000. The sign follows h.
        /// </summary>
        private static double RadiusFromChordSagitta( double h, double s, double maxRadius)
        {
            // A sagitta near zero is treated as straight and returns 0 rather than dividing by a
            // tiny value.
            if (Math.Abs(h) < 1e-10)
                return 0;
            double r = (4 * h * h + s * s) / (8 * h);
            // Radii at or above the limit (50000 in the callers) are also reported as 0, that is
            // as straight.
            if (Math.Abs(r) >= maxRadius)
                return 0;
            return r;
        }

    }
}
