/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Brimeto.Bellerio.GedoScanOfficeTool.GroundCoilDetector.Settings;

public partial class FigureView : UserControl
{
    public FigureView()
    {
        InitializeComponent();
    }
}
