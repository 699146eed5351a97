/*
 * Code-behind for the settings panel; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Settings;

/// <summary>
/// Interaction logic for TrackDetectorSettingsView.xaml
/// </summary>
public partial class TrackDetectorSettingsView : UserControl
{
    public TrackDetectorSettingsView()
    {
        InitializeComponent();
    }
}
