/*
 * Code-behind for the upload item view, which only loads its XAML content.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.StartUploadDialog.Controls;

public partial class UploadItemView
{
    public UploadItemView()
    {
        InitializeComponent();
    }
}
