/*
 * Code-behind for the upload jobs view, which only loads its XAML content.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.Monitoring;

public partial class SeuratUploadsView
{
    public SeuratUploadsView()
    {
        InitializeComponent();
    }
}
