/*
 * Connects the project tree to GongSolutions drag and drop as both source and target. When a drag
 * starts, the explorer's current selection is turned into a payload object, and that payload
 * travels as the drag data. While hovering and on drop, this class only forwards to the payload,
 * which decides whether the target fits and what to apply.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using log4net;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.DragDrop.Payload;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.DragDrop;

/// <summary>
/// Handles dragging (source) and dropping (target) project explorer nodes
/// </summary>
public class DragDropHandler : IDragSource, IDropTarget {
    private static readonly ILog Logger = LogManager.GetLogger("DragDropHandler");
    private readonly ProjectExplorerTool _explorer;

    internal DragDropHandler(ProjectExplorerTool explorer) {
        _explorer = explorer;
    }

    internal ProjectExplorerTool Explorer => _explorer;
    internal ObservableCollection<ITreeViewItemViewModel> SelectedItems => _explorer.SelectedItems;

    #region IDragSource
    public bool CanStartDrag(IDragInfo dragInfo) {
        // When AppArmor.IsDemo() holds, no drag can start.
        if (AppArmor.IsDemo()) {
            return false;
        }

        // Decides from the explorer's selection, not from dragInfo; the payload built here is
        // thrown away and only tells whether one exists.
        return TryDrag
            (new DataTreeSelection(SelectedItems.ToArray()), out _);
    }

    public void StartDrag(IDragInfo dragInfo) {
        if (dragInfo == null) {
            return;
        }
        if (TryDrag(
                new DataTreeSelection(SelectedItems.ToArray()),
                out IDragDropPayload? payload)) {
            Logger.InfoFormat("StartDrag {0}", payload);
            dragInfo.Data = payload;
            dragInfo.Effects = payload!.AllowedEffects;
            return;
        }

        // Reached when the selection yields no payload; the exception reports what dragInfo
        // carried.
        string? type = dragInfo.Data?.GetType().Name ?? "null";
        throw new InvalidOperationException(
            $"StartDrag got invalid payload {type} {dragInfo.Data}");
    }

    /// <summary>
    /// The first payload type whose TryDrag succeeds wins, because || stops there, so the order
    /// matters when a selection could fit more than one type.
    /// </summary>
    private static bool TryDrag(DataTreeSelection selection, out IDragDropPayload? payload) {
        return DragScanTrackPayload.TryDrag(selection, out payload)
               || DragMeasurementPayload.TryDrag(selection, out payload)
               || DragFixPointPayload.TryDrag(selection, out payload)
               || DragOverheadLinePayLoad.TryDrag(selection, out payload)
               || DragCalibrationPayload.TryDrag(selection, out payload)
               || DragLinkedTrackPayload.TryDrag(selection, out payload)
               || DragImagesPayload.TryDrag(selection, out payload)
               || DragProfileEntryPayload.TryDrag(selection, out payload);
    }
    #endregion

    #region IDropTarget
    public void DragEnter(IDropInfo dropInfo) {
    }

    /// <summary>
    /// Drag data that isn't an IDragDropPayload is ignored, leaving the drop info untouched.
    /// </summary>
    public void DragOver(IDropInfo dropInfo) {
        (dropInfo?.Data as IDragDropPayload)?.DragOver(dropInfo!);
    }

    public void DragLeave(IDropInfo dropInfo) {
    }

    public void Drop(IDropInfo dropInfo) {
        (dropInfo?.Data as IDragDropPayload)?.Drop(dropInfo!, Explorer);
    }

    public void Dropped(IDropInfo dropInfo) {
        Logger.Debug("Dropped");
    }

    public void DragDropOperationFinished(DragDropEffects operationResult,
                                          IDragInfo dragInfo) {
    }

    public void DragCancelled() {
        Logger.Debug("DragCancelled");
    }

    /// <summary>
    /// Returning false tells the library this handler did not deal with the exception.
    /// </summary>
    public bool TryCatchOccurredException(Exception exception) {
        return false;
    }
    #endregion
}
