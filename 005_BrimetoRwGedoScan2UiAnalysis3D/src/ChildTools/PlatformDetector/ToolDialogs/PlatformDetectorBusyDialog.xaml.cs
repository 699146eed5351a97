/*
 * Code-behind for the busy dialog; it only loads its XAML.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.PlatformDetector.ToolDialogs;

public partial class PlatformDetectorBusyDialog
{
    public PlatformDetectorBusyDialog()
    {
        this.InitializeComponent();
    }
}
