/*
 * Code-behind for the plane detection view. It only loads its XAML, which holds an empty grid.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.PlaneDetectionTool
{
   /// <summary>
   /// Interaction logic for PlaneDetectionView.xaml
   /// </summary>
   public partial class PlaneDetectionView : UserControl
   {
      public PlaneDetectionView()
      {
         this.InitializeComponent();
      }
   }
}
