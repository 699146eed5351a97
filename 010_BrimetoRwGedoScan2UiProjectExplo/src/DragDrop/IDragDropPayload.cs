/*
 * What a drag out of the project tree carries. Each payload type builds itself from the selection
 * (its static TryDrag), marks fitting targets while hovering and applies itself on drop;
 * DragDropHandler only forwards to it.
 */
using System.Windows;
using GongSolutions.Wpf.DragDrop;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.DragDrop;

public interface IDragDropPayload
{
    DragDropEffects AllowedEffects { get; }

    void DragOver(IDropInfo dropInfo);

    void Drop(IDropInfo dropInfo, ProjectExplorerTool explorer);
}
