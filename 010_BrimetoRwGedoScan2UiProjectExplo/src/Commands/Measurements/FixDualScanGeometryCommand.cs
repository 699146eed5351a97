/*
 * Lets the user correct the mounting geometry of a two-scanner setup on a synchronized
 * measurement, then optionally reset its processed data and save the corrected geometry to a file.
 * DoExecute runs the steps in a fixed order: it refuses when a scan is in use, works out the
 * travel direction to orient the track shown in the editing dialog, asks before deleting the
 * preprocessed and synchronized data, and only after that deletion writes the new geometry into
 * the raw and preprocessed data. Every step reads the single measurement node that the constructor
 * resolves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.GedoScan2.IO.Project.Measurement;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.ImuMeasurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements.Scans;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.FixDualScanGeometry;
using Brimeto.Rw.IO.IniFiles.Scanners;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.IO.Trolley.Items;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Windows.Progress;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Measurements
{
    public sealed class FixDualScanGeometryCommand : CommandBase
    {
        private readonly MeasurementNodeViewModel _measurementNode;

        /// <summary>
        /// Registers the node's BackgroundJob and ContentStatus, the two properties that CanExecute
        /// and IsApplicable read.
        /// </summary>
        public FixDualScanGeometryCommand(MeasurementNodeViewModel measurementNode)
        {
            _measurementNode = measurementNode ?? throw new ArgumentNullException(nameof(measurementNode));
            ListenToAppArmorChanges();
            ListenOn(_measurementNode, vm => vm.BackgroundJob);
            ListenOn(_measurementNode, vm => vm.ContentStatus);
        }

        /// <summary>
        /// Resolves the local measurement node from the IMU parent and throws
        /// InvalidOperationException, carrying the parent's text, when there is none.
        /// </summary>
        public FixDualScanGeometryCommand(ParentMeasurementNodeViewModel imuParentNode)
        {
            var measurementNode = MeasurementsService.GetLocalMeasurementNode(imuParentNode);
            if (measurementNode is null)
                throw new InvalidOperationException(imuParentNode?.ToString());

            _measurementNode = measurementNode;
            ListenToAppArmorChanges();
            ListenOn(_measurementNode, vm => vm.BackgroundJob);
            ListenOn(_measurementNode, vm => vm.ContentStatus);
        }

        /// <summary>
        /// Applies only to measurements with synchronized scans, a track and a geometry that has
        /// exactly two devices.
        /// </summary>
        public override bool IsApplicable => HasSynchronizedScans
                                          && Track is not null
                                          && ScanGeo?.NumberOfDevices == 2;

        public ScanGeometry? ScanGeo => _measurementNode.Metadata?.GetScanGeometry();

        public BSplineTrack? Track => _measurementNode.TrackNode?.Track;

        public bool HasSynchronizedScans => _measurementNode.ContentStatus.HasFlag(MeasurementContentStatus.SynchronizedScans);

        public override bool CanExecute(object parameter)
            => AppArmor.Check(FeatureIds.Gedo3DScan)
            && _measurementNode.BackgroundJob is null
            && IsApplicable;

        protected override void DoExecute(object parameter)
        {
            // Any scan still used by a task stops the command before a dialog opens or data
            // changes.
            var scanUsedByNewTask = _measurementNode.EnumerateScansInUse().FirstOrDefault();
            if (scanUsedByNewTask is not null)
            {
                var title = Localizer.Get("CannotDeleteMeasurementDialog/Title");
                Dialogs.Show(Localizer.Get("CannotDeleteMeasurementDialog/FormattedMessage", scanUsedByNewTask.Name), title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            var scanGeo = ShowMainDialog();
            if (scanGeo is null)
                return;

            // Deletion and the geometry update run only on OK.
            if (ShowConfirmDeletionDialog())
            {
                DeleteSynchronizationData();
                UpdateScanGeometry(scanGeo);
            }

            // This question comes whether or not the deletion was confirmed, so the edited
            // geometry can be saved to a file without changing the measurement.
            if (AskUserToExportResultGeo(scanGeo, out var filename))
                ScanGeometryWriter.Write(scanGeo, filename);
        }

        private ScanGeometry? ShowMainDialog()
        {
            var track = GetTrackInMeasurementDirection();
            // The dialog receives the scans grouped by DeviceId, one array per device.
            var devGroups = _measurementNode.Scans.GroupBy(g => g.DeviceId).ToDictionary(k => k.Key, v => v.ToArray());

            using var dialog = new FixDualScanGeometryDialog(ScanGeo!, track, devGroups);
            // A cancelled or closed dialog gives null, which ends DoExecute.
            return dialog.ShowDialog() == true ? dialog.GetModifiedGeometry() : null;
        }

        private BSplineTrack GetTrackInMeasurementDirection()
        {
            var scanGeo = ScanGeo!;
            // The geometry's own scan direction serves only as the fallback when detection throws.
            var defaultDirection = scanGeo.ScanDirection == Direction.Descending;

            bool dscDetected;
            try
            {
                dscDetected = IsDescendingDirection(Track!);
            }
            catch (Exception ex)
            {
                Logger.Error("failed to detect descending measurement direction", ex);
                dscDetected = defaultDirection;
            }

            var track = Track!;

            // An ascending run returns the project track unchanged.
            if (!dscDetected)
                return track;

            // A descending run gets a reversed copy of the local track and a new chainage line
            // built from every data point of the reversed spline between the local begin and end
            // stations.
            var localTrack = track.LocalTrack.GetReversedCopy();
            var bspline = localTrack.ReferenceSpline;
            var cline = new ChainageLine(Enumerable.Range(0, bspline.NumDataPoints).Select(bspline.EvaluateAtIndex),
                                         localTrack.LocalBeginStation, localTrack.LocalEndStation);
            return new BSplineTrack(localTrack, cline);
        }

        private bool IsDescendingDirection(BSplineTrack track)
        {
            var measMetadata = _measurementNode.Metadata!;
            // Uses the node's own preprocessed data, else the mother node's; when neither exists,
            // the InvalidDataException falls into the caller's catch, which uses the geometry's
            // direction.
            var preprocessedData = (ScanDataBase?)_measurementNode.PreprocessedData
                                ?? _measurementNode.MotherNode?.PreprocessedData as ScanDataBase
                                ?? throw new InvalidDataException();

            // Only the first trolley data entry is checked, and a missing entry or one without
            // sync items counts as ascending.
            var trolleyData = preprocessedData.TrolleyData.Values.FirstOrDefault();
            if (trolleyData is null)
            {
                Logger.Warn("DescendingDetection: Trolley data null?");
                return false;
            }

            // Sorting by odometer puts the projected stations into travel order, so their order on
            // the track shows the direction.
            var syncItems = trolleyData.SynchronizationItems.OrderBy(o => o.Odometer).ToArray();
            if (syncItems.Length == 0)
            {
                Logger.Warn("DescendingDetection: Trolley data without any sync points?");
                return false;
            }

            // A lone chainage value carries its own direction, because one point gives no order to
            // compare.
            if (syncItems.Length == 1 && syncItems[0] is TrolleyChainageValue singleValue)
            {
                return singleValue.ChainageDirection == Direction.Descending;
            }

            var syncPoints = measMetadata.SynchronizationPoints ?? Array.Empty<MeasurementSynchronizationPoint>();
            var syncVals = measMetadata.SynchronizationChainageValues ?? Array.Empty<MeasurementSynchronizationChainage>();

            var projectedStations = new List<double>();
            // Point-number items are matched to metadata sync points by number and chainage values
            // by equal chainage; each match is projected onto the track with extrapolation, and
            // items that fail are logged and skipped.
            foreach (var item in syncItems)
            {
                if (TryGetPointName(item, out var ptNo))
                {
                    var syncPoint = syncPoints.FirstOrDefault(f => f.PointNumber == ptNo);
                    if (syncPoint is not null && track.TryProjectAndExtrapolate(true, syncPoint.Point, true, 1.0, out var res))
                    {
                        projectedStations.Add(res.LocalStation);
                    }
                    else
                    {
                        Logger.WarnFormat("DescendingDetection: failed to project '{0}'", syncPoint?.PointNumber);
                    }
                }
                else if (item is TrolleyChainageValue tcv)
                {
                    var syncVal = syncVals.FirstOrDefault(f => f.Chainage.Equals(tcv.Chainage));
                    if (syncVal is not null && track.TryProjectAndExtrapolate(true, syncVal.Point, true, 1.0, out var res))
                    {
                        projectedStations.Add(res.LocalStation);
                    }
                    else
                    {
                        Logger.WarnFormat("DescendingDetection: failed to project chainage value {0}", syncVal?.Chainage);
                    }
                }
            }

            try
            {
                // A false result from CheckOrder means descending.
                return !ArrayUtils.CheckOrder(projectedStations.ToArray());
            }
            catch (Exception ex)
            {
                Logger.Error("DescendingDetection: sync point ordering not strict", ex);
                // The fallback compares the first and last stations, e.g. 120.0 first and 80.0
                // last gives descending.
                return projectedStations[0] > projectedStations[^1];
            }
        }

        /// <summary>
        /// Both sync-point and chainage-point-number items yield a point number; any other item
        /// returns false with ptNo set to null.
        /// </summary>
        private static bool TryGetPointName(ITrolleySynchronizationItem syncItem, out string ptNo)
        {
            if (syncItem is TrolleySynchronizationPoint tsp)
            {
                ptNo = tsp.PointNumber;
                return true;
            }
            if (syncItem is TrolleyChainagePointNumber tcpn)
            {
                ptNo = tcpn.PointNumber;
                return true;
            }
            ptNo = null!;
            return false;
        }

        private static bool ShowConfirmDeletionDialog()
        {
            var title = Localizer.Get("Common/Warning");
            var result = Dialogs.Show(Localizer.Get("FixBadDualScanGeometryDialog/ConfirmDeletionMessage"), title, MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            return result == MessageBoxResult.OK;
        }

        private void DeleteSynchronizationData()
        {
            // When the node belongs to an IMU measurement, the data is deleted through the mother
            // node; otherwise only the node's own preprocessed and synchronized data goes.
            if (_measurementNode.MotherNode is not null)
            {
                var imuToDelete = _measurementNode.MotherNode;
                var progTask = new DeleteIMUMeasurementTask(imuToDelete, DeletionLevel.PreProcessedAndSynchronized);
                new ProgressDialog(Localizer.Get("ProjectExplorer/DeletingMeasurement"), progTask).ShowDialog();
            }
            else
            {
                var progTask = new DeleteMeasurementTask(_measurementNode, DeletionLevel.PreProcessedAndSynchronized);
                new ProgressDialog(Localizer.Get("ProjectExplorer/DeletingMeasurement"), progTask).ShowDialog();
            }
        }

        private void UpdateScanGeometry(ScanGeometry geo)
        {
            // use ims node when _measNode is imu measurement 
            var imsNode = _measurementNode.MotherNode;
            if (imsNode is null)
                UpdateScanGeometry(_measurementNode, geo);
            else
                UpdateScanGeometry(ProjectExplorerTool.Instance.MeasurementsRootNode.Nodes.OfType<MeasurementNodeViewModel>().FirstOrDefault(n => n.Header == imsNode.Header)!, geo);

            // Saves the project once, after the node's data is updated.
            GedoScan2Project.Current.Save();
        }

        /// <summary>
        /// Writes the geometry as "scan.geo" into the raw and the preprocessed data, where present,
        /// and refreshes the content status of each, so the node reflects the new files.
        /// </summary>
        private static void UpdateScanGeometry(MeasurementNodeViewModel measurementNode, ScanGeometry geo)
        {
            var rawData = measurementNode.RawData;
            if (rawData is not null)
            {
                LoadCalibrationCommand.UpdateScanGeometry(rawData, geo, true, "scan.geo");
                measurementNode.UpdateRawDataContentStatus();
            }

            var preprocData = measurementNode.PreprocessedData;
            if (preprocData is not null)
            {
                LoadCalibrationCommand.UpdateScanGeometry(preprocData, geo, true, "scan.geo");
                measurementNode.UpdatePreprocessedDataContentStatus();
            }
        }

        private static bool AskUserToExportResultGeo(ScanGeometry geo, out string? filename)
        {
            const string scanGeoFilter = "scan geometry|*.geo";

            var title = Localizer.Get("FixBadDualScanGeometryDialog/SaveFileQuestionDialogTitle");
            var result = Dialogs.Show(Localizer.Get("FixBadDualScanGeometryDialog/SaveFileQuestionDialogMessage"),
                                      title, MessageBoxButton.YesNo, MessageBoxImage.Question);

            // Any answer other than Yes returns false with a null filename.
            if (result != MessageBoxResult.Yes)
            {
                filename = null;
                return false;
            }

            // The suggested name joins scanner type and scan name, e.g. type T and scan left give
            // "T_left_fix.geo".
            var defaultFilename = $"{geo.ScannerType}_{geo.ScanName}_fix.geo";
            var initialDir = GedoScan2Project.Current.BaseDirectory;

            return Dialogs.SaveFile(scanGeoFilter, defaultFilename, initialDir, out filename);
        }
    }
}
