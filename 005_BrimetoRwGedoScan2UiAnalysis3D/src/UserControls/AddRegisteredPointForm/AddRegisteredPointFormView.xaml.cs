/*
 * Code-behind for the add-registered-point form that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.UserControls.AddRegisteredPointForm
{
  public partial class AddRegisteredPointFormView : UserControl
  {
    public AddRegisteredPointFormView()
    {
      InitializeComponent();
    }
  }
}
