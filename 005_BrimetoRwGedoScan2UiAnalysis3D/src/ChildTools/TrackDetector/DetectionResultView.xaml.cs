/*
 * Code-behind that only loads the XAML layout of the detection result view.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector;

using System.Windows.Controls;

/// <summary>
/// Interaction logic for DetectionResultView.xaml
/// </summary>
public partial class DetectionResultView : UserControl
{
    public DetectionResultView()
    {
        InitializeComponent();
    }
}
