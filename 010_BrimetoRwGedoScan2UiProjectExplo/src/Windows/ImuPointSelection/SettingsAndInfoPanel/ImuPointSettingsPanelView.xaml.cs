/*
 * Code-behind that keeps a typed reference to its data context. After the fix point drop-down
 * closes, it locks the fix point selection again if the IMU service already holds reference
 * points. The unlock button opens the drop-down so the user can choose a file at once.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services.Imu;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.SettingsAndInfoPanel
{
   public partial class ImuPointSettingsPanelView : UserControl
   {
      private ImuPointSettingsPanelViewModel _viewModel;

      public ImuPointSettingsPanelView()
      {
         this.InitializeComponent();
         this.DataContextChanged += this.OnDataContextChanged;
      }

      private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
      {
         _viewModel = DataContext as ImuPointSettingsPanelViewModel;
      }

      private void OnUnlock(object sender, RoutedEventArgs e)
      {
         this.FixPointSelector.IsDropDownOpen = true;
      }

      private void FixPointSelector_OnDropDownClosed(object sender, EventArgs e)
      {
         if (_viewModel != null)
         {
            // The comparison with true makes a missing service or point list count as no points,
            // which leaves the selection unlocked.
            _viewModel.FixPointSelectionLocked = ImuService.Instance?.ReferencePoints?.Any() == true;
         }
      }
   }
}
