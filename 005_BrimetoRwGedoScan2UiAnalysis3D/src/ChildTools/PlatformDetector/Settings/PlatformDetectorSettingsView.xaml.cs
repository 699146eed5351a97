/*
 * Code-behind for the platform detector settings view; it only loads its XAML.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.PlatformDetector.Settings;

/// <summary>
/// Interaktionslogik für PlatformDetectorSettingsView.xaml
/// </summary>
public partial class PlatformDetectorSettingsView
{
    public PlatformDetectorSettingsView()
    {
        InitializeComponent();
    }
}
