/*
 * Wraps the selected tree items in a DataTreeSelection once, when the args are built, so every
 * subscriber to one raise reads the same object.
 */
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;

public class DataTreeSelectionChangedEventArgs : EventArgs
{
    public DataTreeSelectionChangedEventArgs(ITreeViewItemViewModel[] selectedItems)
    {
        Selection = new DataTreeSelection(selectedItems);
    }

    public DataTreeSelection Selection { get; }
}
