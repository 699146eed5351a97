/*
 * Code-behind for the point search box. Its behaviour comes from XAML bindings to its data
 * context.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.SettingsAndInfoPanel
{
   public partial class DynamicPointSearch : UserControl
   {
      public DynamicPointSearch()
      {
         this.InitializeComponent();
      }
   }
}
