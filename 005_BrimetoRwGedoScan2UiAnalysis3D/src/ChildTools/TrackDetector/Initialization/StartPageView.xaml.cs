/*
 * Code-behind for the start page; it only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Initialization;

/// <summary>
/// Interaction logic for StartPageView.xaml
/// </summary>
public partial class StartPageView : UserControl
{
  public StartPageView()
  {
    InitializeComponent();
  }
}
