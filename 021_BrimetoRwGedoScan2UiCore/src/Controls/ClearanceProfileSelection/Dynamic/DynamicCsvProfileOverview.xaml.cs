/*
 * Code-behind for a user control whose constructor only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Controls.ClearanceProfileSelection.Dynamic
{
  public partial class DynamicCsvProfileOverview : UserControl
  {
    public DynamicCsvProfileOverview()
    {
      InitializeComponent();
    }
  }
}
