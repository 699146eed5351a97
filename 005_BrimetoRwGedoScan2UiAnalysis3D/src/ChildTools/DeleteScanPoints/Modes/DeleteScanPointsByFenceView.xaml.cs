/*
 * Code-behind for the fence mode's view; it only loads the markup.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.DeleteScanPoints.Modes;

public partial class DeleteScanPointsByFenceView : UserControl
{
    public DeleteScanPointsByFenceView() : base()
    {
        InitializeComponent();
    }
}
