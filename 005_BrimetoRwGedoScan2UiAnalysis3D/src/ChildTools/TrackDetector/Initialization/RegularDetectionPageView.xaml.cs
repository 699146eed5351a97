/*
 * Code-behind for the regular detection page; it only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Initialization;

/// <summary>
/// Interaction logic for RegularDetectionPageView.xaml
/// </summary>
public partial class RegularDetectionPageView : UserControl
{
  public RegularDetectionPageView()
  {
    InitializeComponent();
  }
}
