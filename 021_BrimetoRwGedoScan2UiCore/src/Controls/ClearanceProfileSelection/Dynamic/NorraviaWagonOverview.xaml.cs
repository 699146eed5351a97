/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Controls.ClearanceProfileSelection.Dynamic
{
  public partial class NorraviaWagonOverview : UserControl
  {
    public NorraviaWagonOverview()
    {
      InitializeComponent();
    }
  }
}
