/*
 * Extends the dockable document contract with a CanHide flag and a HideCommand.
 */
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Avalon
{
    public interface IAvalonTool : IAvalonDocument
    {
        bool CanHide { get; set; }

        DelegateCommand HideCommand { get; }
    }
}
