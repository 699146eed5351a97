/*
 * Code-behind for the free page; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Initialization;

/// <summary>
///     Interaction logic for PageFreeView.xaml
/// </summary>
public partial class PageFreeView : UserControl
{
    public PageFreeView()
    {
        InitializeComponent();
    }
}
