/*
 * Code-behind for the continue-track page; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Initialization;

/// <summary>
/// Interaction logic for PageContinueTrackView.xaml
/// </summary>
public partial class PageContinueTrackView : UserControl
{
    public PageContinueTrackView()
    {
        InitializeComponent();
    }
}
