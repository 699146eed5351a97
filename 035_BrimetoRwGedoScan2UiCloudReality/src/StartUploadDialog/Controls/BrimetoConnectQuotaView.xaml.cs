/*
 * Code-behind for the quota view; the constructor only loads the XAML-defined content through
 * InitializeComponent.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.StartUploadDialog.Controls;

/// <summary>Interaction logic for BrimetoConnectQuotaView.xaml.</summary>
public partial class BrimetoConnectQuotaView
{
    /// <summary>Initializes a new instance of the <see cref="BrimetoConnectQuotaView"/> class.</summary>
    public BrimetoConnectQuotaView()
    {
        InitializeComponent();
    }
}
