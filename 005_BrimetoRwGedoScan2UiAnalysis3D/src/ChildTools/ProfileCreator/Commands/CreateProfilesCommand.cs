/*
 * Runs the profile export. It collects the station intervals of the selected mode, filters the
 * loaded point clouds down to each interval on a worker thread, and writes every section to a file
 * in the chosen output format. The command parameter string picks the format, and file names get a
 * running index when more than one profile is produced. An existing file raises a replace dialog
 * whose replace-all choice carries over to the remaining files, and cancelling that dialog stops
 * the run. Regular section output also records each written file as an entry in the tool's
 * selected profile group.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Modes;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Output;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Sde;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Windows.ConfirmFileReplace;
using Brimeto.Rw.Wpf.SdeViewer;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Commands
{
    public sealed class CreateProfilesCommand : AsyncCommandBase
    {
        /// <summary>
        /// These strings are also the command parameter values that GetExportMode matches on.
        /// </summary>
        public const string ExportModeRegular = "Regular GEDO Scan Analysis (*.sect)";
        public const string ExportModeChina = "China Section text format (*.sxt)";
        public const string ExportModeExtendedText = "Extended section text format (*.esxt)";
        public const string ExportModeLazAndMeta = "Laz point cloud and metadata (*.laz, *.meta)";

        private readonly ProfileCreationTool _tool;
        private readonly PointCloud3DViewModel _pointCloud3DViewModel;

        public CreateProfilesCommand(ProfileCreationTool tool, PointCloud3DViewModel pointCloud3DViewModel)
        {
            _tool = tool ?? throw new ArgumentNullException(nameof(tool));
            _pointCloud3DViewModel = pointCloud3DViewModel ?? throw new ArgumentNullException(nameof(pointCloud3DViewModel));
            // Subscribes to these tool properties and to the tool's validation errors, so the
            // command's availability follows them.
            ListenOn<ProfileCreationTool, Database>(tool, vm => vm.SdeDatabase);
            ListenOn<ProfileCreationTool, bool>(tool, vm => vm.IsBusy);
            ListenOn<ProfileCreationTool, string>(tool, vm => vm.OutputPath);
            ListenOnValidationErrors(tool);
        }

        internal IProfileCreator SelectedMode => _tool.SelectedMode;
        internal string BaseName => _tool.BaseName;
        internal string OutputPath => _tool.OutputPath;

        internal bool ToolIsBusy
        {
            get => _tool.IsBusy;
            set => _tool.IsBusy = value;
        }

        internal int Progress
        {
            get => _tool.Progress;
            set => _tool.Progress = value;
        }

        public override bool CanExecute(object parameter)
        {
            if (!AppArmor.Check(202u))
                return false;
            if (_tool.SdeDatabase == null)
                return false;
            // Blocks a new run while one is busy and while either the mode or the tool has
            // validation errors.
            return !ToolIsBusy && !_tool.SelectedMode.HasErrors && !_tool.HasErrors;
        }

        protected override async Task ExecuteAsync(object parameter, CancellationToken ct)
        {
            var totalWrittenPoints = 0L;
            var outputMode = GetExportMode(parameter as string);
            var baseName = BaseName;

            Progress = 0;
            // The busy flag is set before any await, so CanExecute stays false for the whole run;
            // finally always clears it and resets progress.
            ToolIsBusy = true;
            try
            {
                // The point sets are captured once, so every profile in this run filters the same
                // clouds.
                var pointSets = _pointCloud3DViewModel.PointCloudModels
                    .Select<SdeRenderModel, IMergeablePointSet>(s => s.SdePointSet)
                    .ToArray();

                var intervals = await CalculateIntervalsAsync(ct);
                if (ct.IsCancellationRequested)
                    return;

                Logger.InfoFormat("Creating {0} profile(s) from {1}", intervals.Count, SelectedMode.Mode);

                var replaceFileMode = ReplaceFileMode.Manual;

                for (var i = 0; i < intervals.Count; i++)
                {
                    if (ct.IsCancellationRequested)
                        return;

                    var interval = intervals[i];
                    Logger.InfoFormat(
                        " Creating profile at chainage {0}, d=±{1:F3}",
                        interval.TrackInfo.GlobalStation, interval.HalfProfileThickness);

                    // Filtering runs off the UI thread, and the section is disposed at the end of
                    // each loop iteration.
                    using var sdeSection = await Task.Run(() => SdeProfileSection.CreateFilterResult(pointSets, interval), ct);
                    if (ct.IsCancellationRequested)
                        return;

                    var filename = GetFilename(baseName, intervals, outputMode, i);
                    // null means the user cancelled the replace dialog and ends the whole run;
                    // false skips only this file.
                    var write = CheckFileExistsAndConfirmReplace(filename, ref replaceFileMode);
                    if (write == null)
                        return;
                    if (write.Value)
                    {
                        Logger.InfoFormat(" Write profile to {0}...", filename);
                        var sw = Stopwatch.StartNew();
                        var writtenPoints = await CreateSingleProfileAsync(interval, sdeSection, outputMode, filename, ct);
                        sw.Stop();
                        Logger.InfoFormat(" done writing {0} points in {1:F3}s", writtenPoints, sw.Elapsed.TotalSeconds);
                        totalWrittenPoints += writtenPoints;
                    }
                    else
                    {
                        Logger.InfoFormat(" Skipping {0} (do not replace)", filename);
                    }

                    // With 4 intervals, progress is 25 after the first one and 100 after the last.
                    Progress = intervals.Count > 1 ? (int) (100.0 * (i + 1) / intervals.Count) : 100;
                }
            }
            catch (OperationCanceledException)
            {
                Logger.Info("cancel");
            }
            catch (Exception ex)
            {
                Logger.Error("failed to create profiles", ex);
            }
            finally
            {
                ToolIsBusy = false;
                Progress = 0;
            }

            // Reached only when the loop finishes or an exception is caught; the early returns
            // inside try leave before this point. A run where every file was skipped or every
            // section came out empty also shows the warning.
            if (totalWrittenPoints == 0)
            {
                Dialogs.Show(
                    Localizer.Get("ProfileCreationTool/NoScanPointsErrorDialog/Message"),
                    Localizer.Get("ProfileCreationTool/NoScanPointsErrorDialog/Header"),
                    MessageBoxButton.OK, MessageBoxImage.Warning, null);
            }
        }

        /// <summary>
        /// Any parameter that matches no known mode string, including null, falls back to regular
        /// section output.
        /// </summary>
        private static IProfileOutput GetExportMode(string parameter)
        {
            return parameter switch
            {
                ExportModeChina => new SectionTextOutput(SectionTextWriter.Mode.Basic),
                ExportModeExtendedText => new SectionTextOutput(SectionTextWriter.Mode.Extended),
                ExportModeLazAndMeta => new LazAndMetaOutput(),
                _ => new ScanSectionOutput(),
            };
        }

        /// <summary>
        /// Gathers the mode's lazily produced intervals. After every 25 intervals, a short delay
        /// lets the UI thread do other work, and that delay throws OperationCanceledException once
        /// cancellation is requested. A cancellation seen between items returns the partial list,
        /// which the caller then discards.
        /// </summary>
        private async ValueTask<List<StationInterval>> CalculateIntervalsAsync(CancellationToken ct)
        {
            var intervals = new List<StationInterval>();
            foreach (var interval in SelectedMode.GetStationIntervals())
            {
                if (ct.IsCancellationRequested)
                    return intervals;
                intervals.Add(interval);
                if (intervals.Count % 25 == 0)
                    await Task.Delay(5, ct);
            }
            return intervals;
        }

        /// <summary>
        /// With several intervals the index is padded to three digits, so i = 7 gives baseName-007
        /// followed by the extension. A single interval uses baseName alone. The path is rooted in
        /// OutputPath.
        /// </summary>
        private string GetFilename(string baseName, List<StationInterval> intervals, IProfileOutput outputMode, int i)
        {
            string filename;
            if (intervals.Count > 1)
                filename = $"{baseName}-{i:D3}{outputMode.Extension}";
            else
                filename = baseName + outputMode.Extension;

            return System.IO.Path.Combine(OutputPath, filename);
        }

        /// <summary>
        /// Returns true to write, false to skip and null to abort. A missing file, or an earlier
        /// replace-all choice, writes without asking. Choosing replace-all here is stored through
        /// the ref parameter, so later files skip the dialog.
        /// </summary>
        private bool? CheckFileExistsAndConfirmReplace(string filename, ref ReplaceFileMode replaceFileMode)
        {
            if (!System.IO.File.Exists(filename) || replaceFileMode == ReplaceFileMode.ReplaceAll)
                return true;
            var dialog = new ConfirmFileReplaceDialog(Application.Current.MainWindow, filename, true);
            if (dialog.ShowDialog() != true)
            {
                Logger.Info("User aborted (file exists, do not replace)");
                return null;
            }

            if (dialog.ReplaceFileMode == ReplaceFileMode.ReplaceAll)
            {
                replaceFileMode = ReplaceFileMode.ReplaceAll;
                return true;
            }

            return dialog.ReplaceFileMode == ReplaceFileMode.ReplaceYes;
        }

        private async ValueTask<long> CreateSingleProfileAsync(StationInterval interval,
            SdeProfileSection sdeSection, IProfileOutput outputMode, string filePath, CancellationToken ct)
        {
            var writtenPoints = await outputMode.CreateOutputAsync(sdeSection, interval, filePath, ct);

            // Only regular section output with at least one written point creates a profile entry;
            // other formats and empty sections just write the file.
            if (writtenPoints > 0 && outputMode is ScanSectionOutput)
            {
                var profileGroup = _tool.SelectedProfileGroup;
                var measurementDate = GetMeasurementDateFromAnyScanOrNow();
                // The track name is null when there is no active analysis or no primary track.
                profileGroup.CreateProfileEntry(filePath, interval.TrackInfo.GlobalStation, _tool.ActiveAnalysis?.PrimaryTrack?.Name, measurementDate);
            }

            return writtenPoints;
        }

        /// <summary>
        /// Uses the first linked scan only. If that scan has no scan geometry or no measurement
        /// time, the current local time is used instead.
        /// </summary>
        private DateTime GetMeasurementDateFromAnyScanOrNow()
        {
            var geometry = _tool.ActiveAnalysis?.LinkedScans.FirstOrDefault()?.MeasurementMetadata?.GetScanGeometry();
            if (geometry == null || !geometry.TryGetMeasurementTime(out var measurementTime))
                return DateTime.Now;
            return measurementTime;
        }
    }
}
