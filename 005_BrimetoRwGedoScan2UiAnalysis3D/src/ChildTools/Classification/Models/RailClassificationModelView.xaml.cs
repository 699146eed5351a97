/*
 * Code-behind for the rail model's view; its constructor only loads the XAML-defined content.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.Classification.Models
{
  /// <summary>
  /// Interaction logic for RailClassificationModelView.xaml
  /// </summary>
  public partial class RailClassificationModelView : UserControl
  {
    public RailClassificationModelView()
    {
      InitializeComponent();
    }
  }
}
