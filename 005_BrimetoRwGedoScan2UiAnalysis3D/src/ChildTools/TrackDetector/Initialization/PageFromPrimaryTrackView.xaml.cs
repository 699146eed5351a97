/*
 * Code-behind for the primary-track page; it only loads the layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Initialization;

/// <summary>
/// Interaction logic for PageFromPrimaryTrackView.xaml
/// </summary>
public partial class PageFromPrimaryTrackView : UserControl
{
  public PageFromPrimaryTrackView()
  {
    InitializeComponent();
  }
}
