/*
 * Lets one or more preprocessed measurements be linked into a 3D analysis by dropping them on an
 * analysis node or on the analyses root. A drop on the root finds or creates the analysis named
 * after the first measurement, then takes the same path as a direct drop. That path links every
 * scan and track of the measurements and ensures the analysis has a primary track. It then copies
 * each measurement's synchronization points, chainage synchronization points and point markers
 * into the analysis's registered point list, projecting them onto the measurement's track where
 * possible.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.GedoScan2.IO.Project.Measurement;
using Brimeto.Rw.GedoScan2.IO.RegisteredPoints;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.LinkedScans;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.LinkedTracks;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements.Scans;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Tracks;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.DragDrop.Payload
{
    internal class DragMeasurementPayload : IDragDropPayload
    {
        public MeasurementNodeViewModel[] MeasurementNodes { get; }

        public DragDropEffects AllowedEffects => DragDropEffects.Link;

        /// <summary>
        /// Only a selection made up solely of measurements can be dragged, and every one must have
        /// preprocessed content. A single unprocessed or non-measurement item rejects the whole
        /// drag with a null payload.
        /// </summary>
        public static bool TryDrag(DataTreeSelection selection, out IDragDropPayload payload)
        {
            payload = null;
            if (selection.SelectedTypes != DataTreeNodes.Measurement || selection.Count < 1)
            {
                return false;
            }

            var draggedNodes = new MeasurementNodeViewModel[selection.Count];
            for (int i = 0; i < selection.SelectedItems.Length; i++)
            {
                if (selection.SelectedItems[i] is not MeasurementNodeViewModel vm || !vm.ContentStatus.HasFlag(MeasurementContentStatus.Preprocessed))
                {
                    return false;
                }

                draggedNodes[i] = vm;
            }

            payload = new DragMeasurementPayload(draggedNodes);

            return true;
        }

        private DragMeasurementPayload(MeasurementNodeViewModel[] measurementNodes)
        {
            MeasurementNodes = measurementNodes;
        }

        /// <summary>
        /// Only analysis nodes and the analyses root accept the drop. For any other target Effects
        /// is left as is, so the drop stays refused.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            object targetItem = dropInfo.TargetItem;
            if (targetItem is RootAnalysis3DNodeViewModel || targetItem is Analysis3DNodeViewModel)
            {
                dropInfo.Effects = DragDropEffects.Link;
                dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
            }
        }

        /// <summary>
        /// Drops on targets other than the two analysis node kinds are ignored.
        /// </summary>
        public void Drop(IDropInfo dropInfo, ProjectExplorerTool explorer)
        {
            object targetItem = dropInfo.TargetItem;

            if (targetItem is RootAnalysis3DNodeViewModel rootTarget)
            {
                DropOntoRootAnalysisNode(rootTarget);
            }

            if (targetItem is Analysis3DNodeViewModel target)
            {
                DropOntoAnalysisNode(target);
            }
        }

        /// <summary>
        /// Example: dropping measurements A and B on the root reuses the analysis whose header is
        /// A, or creates one named A, and links both measurements into it. SingleOrDefault throws
        /// if more than one child has that header.
        /// </summary>
        private void DropOntoRootAnalysisNode(RootAnalysis3DNodeViewModel rootTarget)
        {
            string firstName = MeasurementNodes[0].UniqueName;
            Analysis3DNodeViewModel target = rootTarget.Nodes.SingleOrDefault(s => s.Header == firstName);
            if (target == null)
            {
                target = new Analysis3DNodeViewModel(firstName);
                rootTarget.Add(target);
            }

            DropOntoAnalysisNode(target);
        }

        private void DropOntoAnalysisNode(Analysis3DNodeViewModel target)
        {
            // Scans of all dropped measurements are linked first. Then one linked track is added
            // per measurement that has a track node; measurements without one add no track.
            foreach (ScanNodeViewModel scan in MeasurementNodes.SelectMany(s => s.Scans))
            {
                LinkedScanNodeViewModel linkedScan = new LinkedScanNodeViewModel(target.Header, scan);
                target.AddScan(linkedScan);
            }

            foreach (string trackName in MeasurementNodes.Select(s => s.TrackNode?.Header).Where(w => w != null))
            {
                LinkedTrackNodeViewModel linkedTrack = new LinkedTrackNodeViewModel(target.Header, trackName);
                target.AddTrack(linkedTrack);
            }

            // Called once, after all scans and tracks are linked and before any registered points
            // are added.
            target.EnsurePrimaryTrack();

            foreach (MeasurementNodeViewModel measurement in MeasurementNodes)
            {
                MeasurementMetadata metadata = measurement.Metadata;
                // Measurements without metadata contribute links only, with no registered points.
                if (metadata != null)
                {
                    // Timestamp for this measurement's points: the scanner file's last write time,
                    // or the current time when there is no preprocessed data.
                    DateTime lastWriteTime = measurement.PreprocessedData?.GetScannerFileLastWriteTime() ?? DateTime.Now;
                    TrackNodeViewModel trackNode = measurement.TrackNode;
                    AddSynchronizationPoints(target, metadata.SynchronizationPoints, trackNode, lastWriteTime);
                    AddSynchronizationPoints(target, metadata.SynchronizationChainageValues);
                    AddPointMarker(target, metadata.PointMarkers, trackNode, lastWriteTime);
                }
            }
        }

        /// <summary>
        /// Each point is projected onto the measurement's track with extrapolation allowed. On
        /// success the point carries a measurement reference holding the projection; otherwise only
        /// its number and position are stored. A point equal to one already in the list is skipped,
        /// so dropping the same measurement twice adds no duplicates. Nothing happens when there
        /// are no points or no registered point list.
        /// </summary>
        private static void AddSynchronizationPoints(Analysis3DNodeViewModel target, MeasurementSynchronizationPoint[] synchronizationPoints, TrackNodeViewModel trackNode, DateTime dt)
        {
            if (synchronizationPoints == null)
            {
                return;
            }

            ObservableCollection<RegisteredPoint> registeredPoints = target.RegisteredPointList?.RegisteredPoints;
            if (registeredPoints == null)
            {
                return;
            }

            foreach (MeasurementSynchronizationPoint syncPoint in synchronizationPoints)
            {
                RegisteredPoint registeredPoint;
                if (trackNode?.Track != null && trackNode.Track.TryProjectAndExtrapolate(true, syncPoint.Point, true, 0.1, out ITrackProjectionResult projection))
                {
                    var registeredMeasurement = new RegisteredMeasurement(trackNode.Name, default(MeasurementReferencePoint), projection, true);
                    registeredPoint = new RegisteredPoint(syncPoint.PointNumber, syncPoint.Point, registeredMeasurement, dt);
                }
                else
                {
                    registeredPoint = new RegisteredPoint(syncPoint.PointNumber, syncPoint.Point, dt);
                }

                if (!registeredPoints.Contains(registeredPoint))
                {
                    registeredPoints.Add(registeredPoint);
                }
            }
        }

        /// <summary>
        /// Each point is named by its chainage, formatted with its unit in the current distance
        /// unit system. It carries no track projection and is stamped with the current time rather
        /// than the scanner file time. Points equal to an existing entry are skipped.
        /// </summary>
        private static void AddSynchronizationPoints(Analysis3DNodeViewModel target, MeasurementSynchronizationChainage[] synchronizationChainageValues)
        {
            if (synchronizationChainageValues == null || synchronizationChainageValues.Length == 0)
            {
                return;
            }

            ObservableCollection<RegisteredPoint> registeredPoints = target.RegisteredPointList?.RegisteredPoints;
            if (registeredPoints == null)
            {
                return;
            }

            UnitDisplayStyle displayStyle = UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.Chainage);
            foreach (MeasurementSynchronizationChainage chainage in synchronizationChainageValues)
            {
                var registeredPoint = new RegisteredPoint(displayStyle.FormatWithUnit(chainage.Chainage), chainage.Point, DateTime.Now);
                if (!registeredPoints.Contains(registeredPoint))
                {
                    registeredPoints.Add(registeredPoint);
                }
            }
        }

        /// <summary>
        /// Markers are projected without extrapolation, so when projection fails the marker is
        /// stored without a measurement reference. Unlike synchronization points, every marker is
        /// added with no check for an equal entry, and it keeps its point code.
        /// </summary>
        private static void AddPointMarker(Analysis3DNodeViewModel target, MeasurementPointMarker[] marker, TrackNodeViewModel trackNode, DateTime dt)
        {
            ObservableCollection<RegisteredPoint> registeredPoints = target.RegisteredPointList?.RegisteredPoints;
            if (marker == null || registeredPoints == null)
            {
                return;
            }

            string trackName = trackNode?.Name;
            BSplineTrack track = trackNode?.Track;
            foreach (MeasurementPointMarker pointMarker in marker)
            {
                RegisteredMeasurement registeredMeasurement = null;
                if (track != null && track.TryProject(true, pointMarker.Point, true, out ITrackProjectionResult projection))
                {
                    registeredMeasurement = new RegisteredMeasurement(trackName, default(MeasurementReferencePoint), projection, true);
                }

                registeredPoints.Add(new RegisteredPoint(pointMarker.PointNumber, pointMarker.Point, pointMarker.PointCode, registeredMeasurement, dt));
            }
        }

        /// <summary>
        /// Joins the dragged measurements' own string forms with " | " between them.
        /// </summary>
        public override string ToString()
        {
            if (MeasurementNodes == null)
            {
                return "null";
            }

            return string.Join(" | ", MeasurementNodes.Select(s => s.ToString()));
        }
    }
}
