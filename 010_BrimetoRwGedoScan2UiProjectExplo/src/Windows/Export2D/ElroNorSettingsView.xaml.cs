/*
 * A settings window for a 2D export profile. Its two constructors differ only in which view model
 * they create: one for a new setting with an optional template id, one for editing an existing
 * export entry.
 */
using System.Windows;
using Brimeto.Rw.GedoScan2.DB.Models;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Export2D
{
    /// <summary>
    /// Interaction logic for ElroNorSettingsView.xaml
    /// </summary>
    public partial class ElroNorSettingsView : Window
    {
        /// <summary>
        /// For create
        /// </summary>
        public ElroNorSettingsView(ElroNorSetting elroNorSetting, int templateID = 0)
        {
            InitializeComponent();
            // The DataContext is set after InitializeComponent, and a templateID of 0 is passed on
            // unchanged.
            DataContext = new ElroNorSettingsViewModel(elroNorSetting, templateID);
        }

        /// <summary>
        /// For edit
        /// </summary>
        public ElroNorSettingsView(IExport2DSetting export2DSetting, ElroNorSetting elroNorSetting, long exportEntryID)
        {
            InitializeComponent();
            DataContext = new ElroNorSettingsViewModel(export2DSetting, elroNorSetting, exportEntryID);
        }
    }
}
