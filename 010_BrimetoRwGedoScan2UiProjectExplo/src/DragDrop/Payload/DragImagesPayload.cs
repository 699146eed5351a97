/*
 * Copies one image collection node into a 3D analysis node. On drop, ConsistencyCheck finds the
 * measurement the images came from and tests whether the analysis already uses that measurement's
 * track, scans or clouds. On a mismatch the user is warned and may still go ahead with OK. Any
 * target other than a 3D analysis is ignored, both while hovering and on drop.
 */
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using Brimeto.Rw.GedoScan2.IO.Project.Images;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Images;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements.Scans;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.DragDrop.Payload;

internal class DragImagesPayload : IDragDropPayload {
    public static bool TryDrag(DataTreeSelection selection, out IDragDropPayload? payload) {
        // Only a one-item selection containing an image collection passes; Single below expects
        // that item to be an ImageCollectionNodeViewModel.
        if (selection.Count != 1
            || !selection.Contains(DataTreeNodes.ImageCollection)) {
            payload = null;
            return false;
        }

        ImageCollectionNodeViewModel image = selection.SelectedItems
                                                      .OfType<ImageCollectionNodeViewModel>()
                                                      .Single();
        payload = new DragImagesPayload(image);
        return true;
    }

    private DragImagesPayload(ImageCollectionNodeViewModel node) {
        ImagesNode = node ?? throw new ArgumentNullException(nameof(node));
    }

    public ImageCollectionNodeViewModel ImagesNode { get; }
    public DragDropEffects AllowedEffects => DragDropEffects.Copy;

    public void DragOver(IDropInfo dropInfo) {
        if (dropInfo.TargetItem is not Analysis3DNodeViewModel) {
            return;
        }

        dropInfo.Effects = AllowedEffects;
        dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
    }

    public void Drop(IDropInfo dropInfo, ProjectExplorerTool explorer) {
        if (dropInfo.TargetItem is not Analysis3DNodeViewModel analysis3DNode) {
            return;
        }

        if (!ConsistencyCheck(explorer, this.ImagesNode, analysis3DNode)) {
            var caption = Localizer.Get("ImagesMeasurementMismatchWarning/Title");
            var message = Localizer.Get("ImagesMeasurementMismatchWarning/Message");
            var result = Dialogs.Show(message, caption, MessageBoxButton.OKCancel,
                                      MessageBoxImage.Information);
            // Any answer other than OK aborts the drop.
            if (result != MessageBoxResult.OK) {
                return;
            }
        }

        analysis3DNode.AddImages(ImagesNode);
    }

    private static bool ConsistencyCheck(ProjectExplorerTool explorer,
                                         ImageCollectionNodeViewModel imgNode,
                                         Analysis3DNodeViewModel target) {
        ImsCameraMeasurementMetadata? meta = imgNode.ImsCameraMeasurementMetadata;
        // Images without camera metadata can't be matched to a measurement, so they always pass.
        if (meta is null) {
            return true;
        }
        // Takes the first parent measurement for which imgNode.WasCreatedFrom holds, then that
        // parent's child whose Header equals the synchronization name; a missing parent or child
        // makes the check fail.
        MeasurementNodeViewModel? measurementNodeViewModel
            = explorer.MeasurementsRootNode
                      .OfType<ParentMeasurementNodeViewModel>()
                      .FirstOrDefault(imgNode.WasCreatedFrom)
             ?.Nodes
             .FirstOrDefault(f => f.Header == meta.ImsSynchronizationName);
        if (measurementNodeViewModel is null) {
            return false;
        }

        string? trackName = measurementNodeViewModel.TrackNode?.Name;
        // Matching is by name; if the analysis already links the measurement's track, the check
        // passes at once.
        if (target.LinkedTracks.Any(a => a.Name == trackName)) {
            return true;
        }

        HashSet<string?> scans = new HashSet<string?>(measurementNodeViewModel.Scans
                                                          .Select(s => s.Name));

        // Otherwise the check passes if any linked scan or cloud of the analysis shares a name
        // with one of the measurement's scans.
        return target.LinkedScans.Any(a => scans.Contains(a.Name))
               || target.Clouds.Any(a => scans.Contains(a.Name));
    }
}
