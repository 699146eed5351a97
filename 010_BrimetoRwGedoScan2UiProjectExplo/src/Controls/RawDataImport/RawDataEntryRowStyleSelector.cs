/*
 * Chooses the DataGrid row style for each import entry. A row is disabled when its scanner plugin
 * is installed and the row could be processed but holds no scans; every other row gets the default
 * style.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.RawDataImport
{
    internal class RawDataEntryRowStyleSelector : StyleSelector
    {
        // That's nicer for the designer.
        public static RawDataEntryRowStyleSelector Instance => new RawDataEntryRowStyleSelector();

        public RawDataEntryRowStyleSelector()
        {
            var style = new Style(typeof(DataGridRow));
            style.Setters.Add(new Setter(UIElement.IsEnabledProperty, false));

            DisabledRowStyle = style;
        }

        public Style DisabledRowStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            var vm = (RawDataImportEntryViewModel)item;
            // All four conditions must hold. A row without a plugin, with an uninstalled plugin or
            // with CannotProcess true stays enabled even with zero scans.
            if (vm.ScanReaderPlugin != null
                && vm.ScanReaderPlugin.IsProperlyInstalled
                && !vm.CannotProcess
                && vm.RawScans.Count == 0)
            {
                return DisabledRowStyle;
            }

            return base.SelectStyle(item, container);
        }
    }
}
