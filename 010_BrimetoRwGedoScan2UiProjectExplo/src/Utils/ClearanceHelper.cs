/*
 * Builds the clearance outlines drawn on 2D export plots, stores a chosen outline in the database
 * and formats the clearance name shown for an export entry. CreateClearance reads the entry's
 * export settings and looks up a static profile by file name. It may also build a dynamic profile
 * from a NORRAVIA parameter file or a custom function file, and turns each profile into a colored
 * polyline. Segments become a point chain in GetPointsForClearanceProfile and are rotated into the
 * plot coordinate system in CreatePolyLine. ClearDirectoryTask deletes a directory's contents as a
 * progress task.
 */
using log4net;
using OxyPlot;
using OxyPlot.Annotations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.NorraviaWagon3D;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.CustomFunction;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Core.Utils;
using Brimeto.Rw.GedoScan2.DB;
using Brimeto.Rw.GedoScan2.DB.Logic;
using Brimeto.Rw.GedoScan2.DB.Models;
using Brimeto.Rw.GedoScan2.IO;
using Brimeto.Rw.GedoScan2.IO.ClearanceProfiles.NorraviaWagon;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls.ClearanceProfileSelection.Dynamic;
using Brimeto.Rw.GedoScan2.DB.Enums;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Enums;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Export2D;
using Brimeto.Rw.IO.Trolley.Items;
using Brimeto.Rw.OxyPlotExtensions.Annotations;
using Brimeto.Rw.Wpf.Core.Windows.Progress;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Utils
{
    public static class ClearanceHelper
    {
        static readonly ILog Logger = LogManager.GetLogger("ClearanceHelper");

        public static async Task<List<PolylineAnnotation>> CreateClearance(ExportEntry exportEntry,
            ScanSection scanSection)
        {
            Logger.Info("Start creating clearance ...");

            var clearance = new List<PolylineAnnotation>();
            var exportGroup = exportEntry.ExportGroup;
            var exportType = (ExportType)exportGroup.Type;
            // An entry-level SettingsID above zero overrides the group's settings.
            var settings = SettingsHelper.GetSettingByID(
                exportType,
                exportEntry.SettingsID > 0 ? exportEntry.SettingsID : exportGroup.SettingsID);

            string clearanceFile = string.Empty;
            string dynamicClearanceFile = string.Empty;
            var clearanceType = ClearanceType.None;
            // Only Dxf settings supply a dynamic clearance file and type; for WinLue both stay
            // empty, so no dynamic profile is built.
            switch (exportType)
            {
                case ExportType.Dxf:
                    var dxfSetting = (DxfSetting)settings;
                    clearanceFile = dxfSetting.ClearanceFile;
                    dynamicClearanceFile = dxfSetting.DynamicClearanceFile;
                    clearanceType = (ClearanceType)dxfSetting.ClearanceType;
                    break;

                case ExportType.WinLue:
                    var winLueSetting = (WinLueSetting)settings;
                    clearanceFile = winLueSetting.ClearanceFile;
                    break;
            }

            IClearanceProfile staticClearanceProfile = ProfileService.EnumerateProfiles()
                .FirstOrDefault(p => p.Name.Equals(Path.GetFileNameWithoutExtension(clearanceFile)));
            IDynamicClearanceProfile dynamicClearanceProfile = null;
            if (!string.IsNullOrEmpty(dynamicClearanceFile))
            {
                switch (clearanceType)
                {
                    case ClearanceType.Norravia:
                        // The NORRAVIA profile takes the static profile as input, so the static lookup
                        // above must come first.
                        dynamicClearanceProfile = CreateNorraviaClearanceProfile(dynamicClearanceFile, scanSection,
                            staticClearanceProfile);
                        break;
                    case ClearanceType.EResult:
                    case ClearanceType.BwResult:
                    case ClearanceType.Calculation:
                        dynamicClearanceProfile = await CreateDynamicClearanceProfile(dynamicClearanceFile, scanSection);
                        break;
                }
            }

            if (staticClearanceProfile != null)
            {
                Logger.Info("Create static clearance..");
                var segList = staticClearanceProfile.GetStaticSegments().ToList();
                List<Point2D> clearancePoints = GetPointsForClearanceProfile(segList);
                clearance.Add(CreatePolyLine(OxyColors.DarkOrange, clearancePoints));
            }

            if (dynamicClearanceProfile != null)
            {
                Logger.Info("Create dynamic clearance..");
                // The dynamic outline is evaluated at the scan section's local chainage.
                var segList = dynamicClearanceProfile.GetDynamicSegments(scanSection.LocalChainage).ToList();
                List<Point2D> clearancePoints = GetPointsForClearanceProfile(segList);

                clearance.Add(CreatePolyLine(OxyColors.Yellow, clearancePoints));
            }

            // Holds zero, one or two polylines, with the static one first (dark orange) and the
            // dynamic one after it (yellow).
            return clearance;
        }

        public static void SaveClearanceProfile(PolylineAnnotation clearance, long exportEntryID)
        {
            if (clearance == null)
            {
                Logger.Error("No clearance annotation found.");
                return;
            }

            var orientation = AppSettings.Default.OxyPlotCoordinateSystem;
            // Expects at least one point; the index access on the next line throws for an empty
            // annotation.
            var clearancePolyLine = clearance.Points.Select(p => new Point2D(p.X, p.Y)).ToList();
            // Appends the first point again, so the stored polyline is closed.
            clearancePolyLine.Add(clearancePolyLine[0]);

            // Stored with rotation 0 on the "Clearance" layer, in the configured plot orientation.
            ScanOfficeDatabase.SaveClearanceProfile(PolyLineHelper.CreatePolyLineAnnotation(
            exportEntryID, clearancePolyLine, orientation, 0, "Clearance", 1));
        }

        public static void SetClearanceProfileToolTip(ExportEntryViewModel entryViewModel,
            string staticClearanceProfile,
            string dynamicClearanceProfile)
        {
            string profileName = Path.GetFileNameWithoutExtension(staticClearanceProfile);

            dynamicClearanceProfile = Path.GetFileNameWithoutExtension(dynamicClearanceProfile);
            // The static name comes first and the dynamic name goes in parentheses, for example
            // "A.dxf" and "B.func" give "A (B)"; with only a dynamic file the result is "B".
            if (string.IsNullOrEmpty(profileName))
                profileName = dynamicClearanceProfile;
            else if (!string.IsNullOrEmpty(dynamicClearanceProfile))
                profileName += " (" + dynamicClearanceProfile + ")";

            entryViewModel.ClearanceProfile = profileName;
        }

        private static GedoScanOfficePolyLineAnnotation CreatePolyLine(
          OxyColor color, List<Point2D> clearancePoints)
        {
            var result = new GedoScanOfficePolyLineAnnotation
            {
                Color = color,
                TextColor = color,
                LineStyle = LineStyle.Solid,
                EntityLayer = "Clearance"
            };

            // Uses the same configured coordinate system as SaveClearanceProfile with rotation 0,
            // so plotted and stored outlines line up.
            var points2D = DataManipulationHelper.RotateData(clearancePoints, AppSettings.Default.OxyPlotCoordinateSystem, 0);
            result.Points.AddRange(points2D.Select(p => new DataPoint(p.X, p.Y)));
            return result;
        }

        private static List<Point2D> GetPointsForClearanceProfile(List<ISegment2D> segments)
        {
            // Assumes the segments are contiguous: only the first segment adds its start point,
            // and every later start is taken to equal the previous end point.
            List<Point2D> points2D = [];

            foreach (var seg in segments)
            {
                if (points2D.Count == 0)
                    points2D.Add(seg.StartPoint);

                if (seg is Arc2D arc)
                {
                    var arcPoints = arc.GetPoints();
                    // Skips the first and last arc samples because the segment's own start and end
                    // points already cover them; a line A→B followed by an arc B→C sampled as [B,
                    // p1, p2, C] gives A, B, p1, p2, C.
                    for (int i = 1; i < arcPoints.Length - 1; i++)
                        points2D.Add(arcPoints[i]);
                }

                points2D.Add(seg.EndPoint);
            }

            return points2D;
        }

        private static IDynamicClearanceProfile CreateNorraviaClearanceProfile(
            string filePath, ScanSection scanSection, IClearanceProfile staticClearanceProfile)
        {
            NorraviaDynamicClearanceParameters norraviaWagonParameterSet =
                NorraviaWagonParameterService.Load(filePath);
            // Runs synchronously on the caller's thread, unlike the custom-function path below.
            return NorraviaDynamicClearanceProfile2.CreateShort(scanSection.Track, scanSection.LocalChainage,
                norraviaWagonParameterSet, staticClearanceProfile); ;
        }

        private static async Task<IDynamicClearanceProfile> CreateDynamicClearanceProfile(
            string filePath, ScanSection scanSection)
        {
            var wagon = new CustomFunctionMetadata(filePath, isDesignTrackRequired: false);
            // The function file is loaded asynchronously first; only the profile construction
            // moves to the thread pool.
            var func = await wagon.LoadFuncAsync(CancellationToken.None);
            return await Task.Run(() => CustomFunctionClearanceProfile.CreateSimple(
                    wagon.FileName,
                    wagon.Name,
                    func, scanSection.Track, scanSection.TrackInfo));
        }

    }

    /// <summary>
    /// Deletes everything below a root directory while reporting percentage progress; the root
    /// itself is kept.
    /// </summary>
    internal sealed class ClearDirectoryTask : IProgressTask
    {
        private readonly string _rootDir;
        public ClearDirectoryTask(string rootDir)
        {
            _rootDir = rootDir;
        }

        public void Run(IProgress<ProgressInfo> progressCallback, CancellationToken ct)
        {
            DirectoryInfo rootInfo = new DirectoryInfo(_rootDir);
            // A missing root returns at once without any progress report.
            if (rootInfo.Exists == false)
            {
                return;
            }
            // Files are collected from all levels but only top-level subdirectories are listed, so
            // count is every file plus the direct subdirectories.
            FileInfo[] files = rootInfo.GetFiles("*", SearchOption.AllDirectories);
            DirectoryInfo[] subDirs = rootInfo.GetDirectories();
            int count = files.Length + subDirs.Length;
            int current = 0;
            int progress = 0;
            void UpdateProgress(string name)
            {
                // The prefix increment runs before the multiplication and the division is integer,
                // so three items report 33, 66 and 100; a report goes out only when the whole
                // percentage changes.
                int p = 100 * ++current / count;
                if (p != progress)
                {
                    progress = p;
                    progressCallback.Report(new ProgressInfo(name, progress));
                }
            }
            // Files, including nested ones, are deleted one by one first, so each subdirectory
            // holds only folders when it is removed recursively below.
            foreach (var file in files)
            {
                file.Delete();
                UpdateProgress(file.Name);
            }
            foreach (var subDir in subDirs)
            {
                subDir.Delete(true);
                UpdateProgress(subDir.Name);
            }
        }
    }
}
