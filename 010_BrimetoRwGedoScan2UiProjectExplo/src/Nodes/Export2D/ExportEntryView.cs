/*
 * Code-behind for an export entry's tree view control; it only loads its XAML-defined components.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Export2D
{
    public partial class ExportEntryView : UserControl
    {
        public ExportEntryView()
        {
            InitializeComponent();
        }
    }
}
