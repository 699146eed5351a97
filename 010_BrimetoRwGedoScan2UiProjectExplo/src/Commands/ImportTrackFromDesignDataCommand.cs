/*
 * Imports a track from design alignment files. A dialog collects the file paths and settings. The
 * alignment is then built and converted to a B-spline track on a long-running background task,
 * while a temporary progress node in the tracks tree shows the percentage. The command stays
 * disabled while busy, and the conversion's progress callback checks the shared cancellation
 * token. The track is saved under a unique name derived from the horizontal alignment file only
 * when the task ends uncancelled with a non-null track. LoadDesignTrack is static and takes all
 * its inputs as parameters, so it does not depend on command state.
 */
using Brimeto.Rw.GedoScan2.DB.Logic;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Windows.ImportDesignData;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.JalneLin;
using Brimeto.Rw.Wpf.Core.ViewModels;
using JalneLin;
using TrackType = Brimeto.Rw.JalneLin.TrackType;
using VerticalCurveType = Brimeto.Rw.JalneLin.VerticalCurveType;
using IntervalVerticalCurveType = Brimeto.Rw.Core.Track.Metadata.IntervalData.VerticalCurveType;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands
{
    internal class ImportTrackFromDesignDataCommand : AsyncCommandBase
    {
        /// <summary>
        /// Tracks root node of the tree; the temporary progress node is added to and removed from
        /// it around the background work.
        /// </summary>
        private readonly RootTracksNodeViewModel _tracksRootNode;

        public ImportTrackFromDesignDataCommand(RootTracksNodeViewModel tracksRootNode)
        {
            _tracksRootNode = tracksRootNode;
        }

        /// <summary>
        /// Requires either of two licence modules, and returns false while a previous import is
        /// still running.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            return (AppArmor.Check(AppModule.CommonTrackFormat) ||
                    AppArmor.Check(AppModule.GedoDataEditingModule)) && !IsBusy;
        }

        protected override async Task ExecuteAsync(object parameter, CancellationToken ct)
        {
            ImportDesignDataDialog dialog = new ImportDesignDataDialog(Application.Current.MainWindow);
            // ShowDialog returns a nullable bool, and both null and false abort before anything is
            // logged or created.
            if (!(dialog.ShowDialog() ?? false))
            {
                return;
            }

            var vm = dialog.ViewModel;

            // The unique header comes from the horizontal alignment file; a blank result ends the
            // import silently.
            string uniqueName = TrackService.GetUniqueHeaderFromFilename(vm.HorizontalAlignmentFile);
            if (string.IsNullOrWhiteSpace(uniqueName)) return;

            Logger.InfoFormat
            (
                "Starting Track Import from Design Data '{0}' into '{1}'...",
                vm.HorizontalAlignmentFile,
                uniqueName
            );

            BackgroundWorkerNodeViewModel progressNode = new BackgroundWorkerNodeViewModel(uniqueName, CancellationTokenSource);
            // Progress<int> captures the synchronization context it is created on, here the UI
            // thread, so reports from the background task update the node on that thread.
            IProgress<int> progressCallback = new Progress<int>(i => progressNode.Progress = i);
            _tracksRootNode.Add(progressNode);

            BSplineTrack track;
            try
            {
                // LongRunning asks the scheduler for a dedicated thread, since the conversion
                // occupies it for the whole import.
                track = await Task.Factory.StartNew
                (
                    () => LoadDesignTrack(vm, progressCallback, ct),
                    TaskCreationOptions.LongRunning
                );

                // Returning here still runs the finally block, so the progress node is removed
                // after success, cancellation or an exception.
                if (ct.IsCancellationRequested || track == null) return;
            }
            finally
            {
                _tracksRootNode.Remove(progressNode);
            }

            // Reached only with a non-null, uncancelled track; exceptions from the task propagate
            // before this line.
            TrackService.SaveTrackAtRoot(track, uniqueName);
        }

        /// <summary>
        /// Builds the alignment file set, maps the dialog's enums onto the alignment library's
        /// enums and converts the alignment to a B-spline track. It returns null if cancellation
        /// was requested.
        /// </summary>
        internal static BSplineTrack LoadDesignTrack(ImportDesignDataViewModel vm, IProgress<int> progressCallback, CancellationToken ct)
        {
            AlignmentFiles alignmentFiles;
            // Without a chainage file the three-file constructor is used; with one, the vertical
            // and cant files each carry a flag saying whether they refer to chainage.
            if (string.IsNullOrEmpty(vm.ChainageFile))
            {
                alignmentFiles = new AlignmentFiles(
                    vm.HorizontalAlignmentFile,
                    vm.VerticalAlignmentFile,
                    vm.CantFile
                );
            }
            else
            {
                alignmentFiles = new AlignmentFiles(
                    vm.HorizontalAlignmentFile,
                    vm.ChainageFile,
                    vm.VerticalAlignmentFile,
                    vm.VerticalAlignmentRefersToChainage,
                    vm.CantFile,
                    vm.CantRefersToChainage
                );
            }

            // Optional extra files are attached only when a non-blank path was given.
            if (!string.IsNullOrWhiteSpace(vm.GaugeExtensionFile))
            {
                alignmentFiles.SetGaugeExtension(vm.GaugeExtensionFile, vm.GaugeExtensionRefersToChainage);
            }
            if (!string.IsNullOrWhiteSpace(vm.PrecamberFile))
            {
                alignmentFiles.SetPrecamber(vm.PrecamberFile);
            }
            if (!string.IsNullOrWhiteSpace(vm.CantOffsetFile))
            {
                alignmentFiles.SetCantOffset(vm.CantOffsetFile);
            }

            TrackType trackType;
            // Maps each design track type onto the library type of the same name; an unknown value
            // throws ArgumentOutOfRangeException, which surfaces through the awaited task.
            switch (vm.TrackType)
            {
                case DesignTrackType.Dim2:
                    trackType = TrackType.Dim2;
                    break;
                case DesignTrackType.Dim2VariableGauge:
                    trackType = TrackType.Dim2VariableGauge;
                    break;
                case DesignTrackType.Dim360:
                    trackType = TrackType.Dim360;
                    break;
                case DesignTrackType.Dim360VariableGauge:
                    trackType = TrackType.Dim360VariableGauge;
                    break;
                case DesignTrackType.Db85:
                    trackType = TrackType.Db85;
                    break;
                case DesignTrackType.Db2020:
                    trackType = TrackType.Db2020;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(vm));
            }

            VerticalCurveType verticalCurveType;
            switch (vm.VerticalCurveType)
            {
                case IntervalVerticalCurveType.Continuous:
                    verticalCurveType = VerticalCurveType.Continuous;
                    break;
                case IntervalVerticalCurveType.Sectional:
                    verticalCurveType = VerticalCurveType.Sectional;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(vm));
            }

            AlignmentSettings aSettings = new AlignmentSettings
            (
                trackType,
                verticalCurveType
            );

            // The field side is set only for Db2020; other types keep the settings' default.
            if (vm.TrackType == DesignTrackType.Db2020)
            {
                aSettings.Db2020FieldSide = vm.FieldSide;
            }

            global::JalneLin.Alignment alignment = new global::JalneLin.Alignment(alignmentFiles, aSettings);

            global::JalneLin.Alignment alignmentBSpline = alignment.ConvertToBSplineTrackAlignment
            (
                vm.ReferenceGauge,
                vm.BaseCant,
                progress =>
                {
                    // Each progress report also hands the current cancellation state back to the
                    // conversion as the callback's return value.
                    progressCallback.Report(progress);
                    return ct.IsCancellationRequested;
                }
            );

            // A cancellation that arrives after conversion still yields null, so the caller saves
            // nothing.
            return ct.IsCancellationRequested ? null : alignmentBSpline.GetBSplineTrack();
        }
    }
}
