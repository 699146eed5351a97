/*
 * Hosts the DXF settings window. Each constructor builds a DxfSettingsViewModel as the
 * DataContext. The handlers keep the static clearance combo box in step with the dynamic gauge
 * menu and accept only digits in the numeric boxes.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Brimeto.Rw.GedoScan2.DB.Models;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Export2D
{
    /// <summary>
    /// Interaction logic for DxfSettingsView.xaml
    /// </summary>
    public partial class DxfSettingsView : Window
    {
        public DxfSettingsView(DxfSetting dxfSetting, int templateID = 0)
        {
            InitializeComponent();
            DataContext = new DxfSettingsViewModel( dxfSetting, templateID );
        }

        public DxfSettingsView(IExport2DSetting export2DSetting, DxfSetting dxfSetting, long exportEntryID)
        {
            InitializeComponent();
            DataContext = new DxfSettingsViewModel( export2DSetting, dxfSetting, exportEntryID );
        }

        /// <summary>
        /// Bound on the NORRAVIA, SBB and CIS parent items, so clicks on their generated children bubble
        /// up to it. It selects index 0, the empty entry the view model adds, and locks the static
        /// combo box while a dynamic gauge is in use.
        /// </summary>
        private void MenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            cmbClearanceProfile.SelectedIndex = 0;
            cmbClearanceProfile.IsEnabled = false;
        }
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            cmbClearanceProfile.IsEnabled = true;
        }

        /// <summary>
        /// Only the newly typed text is tested, not the whole box content, so a minus sign or
        /// decimal point is rejected keystroke by keystroke.
        /// </summary>
        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex integerRegex = new Regex("^[0-9]*$");
            e.Handled = !integerRegex.IsMatch( e.Text );
        }
    }
}
