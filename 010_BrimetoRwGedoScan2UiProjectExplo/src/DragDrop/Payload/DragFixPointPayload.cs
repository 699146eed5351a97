/*
 * Drags one fix point collection onto a 3D analysis node and adds the collection's reference
 * points to that analysis's registered point list. TryDrag accepts a fix point node directly, or a
 * linked selection that it resolves by header through ProjectExplorerTool.Instance. On drop,
 * points whose number is already registered are skipped. Each new point is projected onto the
 * analysis's primary track when possible, so that it can carry a measurement reference.
 */
using System.Linq;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.IO.RegisteredPoints;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.FixPoints;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.DragDrop.Payload;

class DragFixPointPayload : IDragDropPayload {
    public static bool TryDrag(DataTreeSelection selection, out IDragDropPayload? payload) {
        payload = null;
        // && binds tighter than ||, so this rejects any selection whose type is neither FixPoint
        // nor LinkedFixPoints, and any selection that doesn't have exactly one item.
        if (selection.SelectedTypes != DataTreeNodes.FixPoint
            && selection.SelectedTypes != DataTreeNodes.LinkedFixPoints
            || selection.Count != 1) {
            return false;
        }

        FixPointsNodeViewModel? fixPointNode =
            selection.SelectedItems[0] as FixPointsNodeViewModel;
        if (fixPointNode is null) {
            /* this may happen after open new project internally links the
             * root nodes and the linked view are not
             * able to reference the child nodes (got no reference to be set properly)
             * and replacing them is not sufficient either. So we have to use the
             * new project root node and search the relating fix point node.
             */
            if (selection.SelectedItems[0] is LinkedFixPointSelection
                fixPointSelection) {
                // Only the first node whose Header equals the stored header is used; if none
                // matches, no drag starts.
                fixPointNode = ProjectExplorerTool.Instance.FixPointsRootNode.Nodes
                                                  .OfType<FixPointsNodeViewModel>()
                                                  .FirstOrDefault(fn => fn.Header
                                                      == fixPointSelection.FixPointNodeHeader);
                if (fixPointNode is null) {
                    return false;
                }
            }
            else {
                return false;
            }
        }

        payload = new DragFixPointPayload(fixPointNode);
        return true;
    }

    private DragFixPointPayload(FixPointsNodeViewModel fixPointNode) {
        FixPointNode = fixPointNode;
    }

    public DragDropEffects AllowedEffects => DragDropEffects.Move;
    public FixPointsNodeViewModel FixPointNode { get; }

    public void DragOver(IDropInfo dropInfo) {
        if (dropInfo.TargetItem is Analysis3DNodeViewModel) {
            dropInfo.Effects = DragDropEffects.Move;
            dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
        }
    }

    public void Drop(IDropInfo dropInfo, ProjectExplorerTool explorer) {
        if (dropInfo.TargetItem is Analysis3DNodeViewModel nodeTarget) {
            DropOntoAnalysisNode(nodeTarget);
        }
    }

    private void DropOntoAnalysisNode(Analysis3DNodeViewModel nodeTarget) {
        // Holds the point numbers registered before this drop; the set is built once, so it
        // reflects the list as it was when the drop began.
        HashSet<string> pointNumbersOnControlPointList = nodeTarget.RegisteredPointList
                                                                   .RegisteredPoints
                                                                   .Select(rp
                                                                            => rp.PointNumber)
                                                                   .ToHashSet();
        ILinkedTrack? track = nodeTarget.PrimaryTrack;
        // One timestamp is shared by every point added in this drop.
        var creationTime = DateTime.Now;
        IDictionary<string, string>
            pointCodes = this.FixPointNode.Codes;

        (string name, Point3D point) point;
        foreach ((string name, Point3D dbPoint) in this.FixPointNode.ReferencePoints) {
            (point.name, point.point) = (name, dbPoint);
            if (pointNumbersOnControlPointList.Contains(point.name)) {
                continue;
            }

            // Each reference point name is looked up with the indexer, so Codes must hold an entry
            // for every name.
            string code = pointCodes[point.name];
            // If there is a primary track whose Track can project the point, the registered point
            // gets a measurement on that track, referenced to its start and flagged as a reference
            // fix point. With no track, or when the projection fails, the point is stored without
            // a measurement.
            if (track?.Track != null
                && track.Track.TryProjectAndExtrapolate(true, point.point,
                                                        true, 0.1,
                                                        out var projection)) {
                var registeredMeasurement = new RegisteredMeasurement
                    (track.Name,
                     MeasurementReferencePoint.Start,
                     projection,
                     isReferenceFixpoint: true);
                var registeredPoint = new RegisteredPoint(point.name,
                                                          point.point,
                                                          code,
                                                          registeredMeasurement,
                                                          creationTime);
                nodeTarget.RegisteredPointList.RegisteredPoints.Add(registeredPoint);
            } else {
                var registeredPoint = new RegisteredPoint(point.name,
                                                          point.point,
                                                          code,
                                                          creationTime);
                nodeTarget.RegisteredPointList.RegisteredPoints.Add(registeredPoint);
            }
        }
    }
}
