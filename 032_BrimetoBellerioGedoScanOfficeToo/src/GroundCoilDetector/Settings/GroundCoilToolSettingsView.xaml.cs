/*
 * Code-behind for the settings view user control; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Brimeto.Bellerio.GedoScanOfficeTool.GroundCoilDetector.Settings;

public partial class GroundCoilToolSettingsView : UserControl
{
    public GroundCoilToolSettingsView()
    {
        InitializeComponent();
    }
}
