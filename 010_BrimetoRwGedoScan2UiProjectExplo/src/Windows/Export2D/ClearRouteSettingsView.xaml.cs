/*
 * Code-behind for the clear-route settings window: it binds the window and the four track panels
 * to view models and applies UI rules that the bindings do not cover. Choosing the second file
 * extension limits the dialog to track 1 and hides cant and radius. The distance unit box converts
 * the stored distance in place. Unchecking a track also unchecks every later track, so the enabled
 * tracks stay contiguous from track 2 onward.
 */
using System.Windows;
using System.Windows.Controls;
using Brimeto.Rw.GedoScan2.DB.Models;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Export2D
{
    /// <summary>
    /// Interaction logic for ClearRouteSettingsView.xaml
    /// </summary>
    public partial class ClearRouteSettingsView : Window
    {
        private readonly ClearRouteSetting _setting;
        /// <summary>
        /// True until the first distance-unit selection change, which is swallowed so that setting
        /// the initial unit does not rescale the distance.
        /// </summary>
        private bool _init;

        public ClearRouteSettingsView(ClearRouteSetting clearRouteSetting, int templateID = 0)
        {
            InitializeComponent();
            _init = true;
            _setting = clearRouteSetting;
            DataContext = new ClearRouteSettingsViewModel(clearRouteSetting, templateID);
        }

        public ClearRouteSettingsView(Core.DataTree.Profiles2D.IExport2DSetting export2DSetting, ClearRouteSetting clearRouteSetting, long exportEntryID)
        {
            InitializeComponent();
            _init = true;
            _setting = clearRouteSetting;
            var vm = new ClearRouteSettingsViewModel(export2DSetting, clearRouteSetting, exportEntryID);
            DataContext = vm;
            // Only a positive entry ID binds the panels to the view model's track objects.
            // Otherwise each panel keeps the ClearRouteTrackViewModel it created in its own
            // constructor.
            if (exportEntryID > 0)
            {
                uctrlTrack1.DataContext = new ClearRouteTrackViewModel(vm.ClearRouteTrack1);
                uctrlTrack2.DataContext = new ClearRouteTrackViewModel(vm.ClearRouteTrack2);
                uctrlTrack3.DataContext = new ClearRouteTrackViewModel(vm.ClearRouteTrack3);
                uctrlTrack4.DataContext = new ClearRouteTrackViewModel(vm.ClearRouteTrack4);
            }
        }

        private void CmbFileExtension_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = (ClearRouteSettingsViewModel)DataContext;

            var t1Vm = (ClearRouteTrackViewModel)uctrlTrack1.DataContext;
            var t2Vm = (ClearRouteTrackViewModel)uctrlTrack2.DataContext;
            var t3Vm = (ClearRouteTrackViewModel)uctrlTrack3.DataContext;
            var t4Vm = (ClearRouteTrackViewModel)uctrlTrack4.DataContext;

            // Every selection first resets to the unrestricted state, so leaving index 1 brings
            // tracks 2 to 4 and the cant and radius fields back.
            vm.HideCantAndRadius = false;
            t1Vm.HideCantAndRadius = false;
            t2Vm.HideCantAndRadius = false;
            t3Vm.HideCantAndRadius = false;
            t4Vm.HideCantAndRadius = false;

            chkTrack2.IsEnabled = true;
            chkTrack3.IsEnabled = true;
            chkTrack4.IsEnabled = true;
            if ((sender as ComboBox)!.SelectedIndex == 1)
            {
                // Unchecking track 2 runs its Unchecked handler, which clears tracks 3 and 4 too.
                // Disabling the boxes afterwards keeps them off.
                chkTrack2.IsChecked = false;
                chkTrack3.IsChecked = false;
                chkTrack4.IsChecked = false;
                chkTrack2.IsEnabled = false;
                chkTrack3.IsEnabled = false;
                chkTrack4.IsEnabled = false;
                vm.HideCantAndRadius = true;
                t1Vm.HideCantAndRadius = true;
                t2Vm.HideCantAndRadius = true;
                t3Vm.HideCantAndRadius = true;
                t4Vm.HideCantAndRadius = true;
            }
        }

        private void CmbDistanceBase_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_init)
            {
                _init = false;
                return;
            }

            // Converts the stored value in place: M multiplies by 0.6213711922, K by 1.609344. For
            // example, 10 switched to M becomes 6.2137 in the text box, and switching back to K
            // shows 10.0000.
            if (cmbDistance.SelectedItem.ToString() == "M")
            {
                _setting.Distance *= 0.6213711922;
            }
            else
            {
                _setting.Distance *= 1.609344;
            }
            txtDistance.Text = _setting.Distance.ToString("F4");
            txtDistance.Focus();
        }

        /// <summary>
        /// Unchecking track 3 here in turn fires the track 3 handler, which also clears track 4.
        /// </summary>
        private void ChkTrack2_OnUnchecked(object sender, RoutedEventArgs e)
        {
            chkTrack3.IsChecked = false;
            chkTrack4.IsChecked = false;
        }

        private void ChkTrack3_OnUnchecked(object sender, RoutedEventArgs e)
        {
            chkTrack4.IsChecked = false;
        }
    }
}
