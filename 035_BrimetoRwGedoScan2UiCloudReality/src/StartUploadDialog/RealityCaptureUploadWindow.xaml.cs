/*
 * Code-behind for the upload dialog; the constructor only loads the XAML-defined content.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.StartUploadDialog;

/// <summary>Interaction logic for RealityCaptureUploadWindow.xaml.</summary>
public partial class RealityCaptureUploadWindow
{
    /// <summary>Initializes a new instance of the <see cref="RealityCaptureUploadWindow"/> class.</summary>
    public RealityCaptureUploadWindow()
    {
        InitializeComponent();
    }
}
