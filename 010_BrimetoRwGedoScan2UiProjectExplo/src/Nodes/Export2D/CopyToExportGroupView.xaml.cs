/*
 * Dialog window that sets its own DataContext to a new CopyToExportGroupViewModel, passing false
 * for both constructor flags.
 */
using System.Windows;

using Brimeto.Rw.GedoScan2.Ui.Core.Services;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Export2D
{
    public partial class CopyToExportGroupView : Window
    {
        public CopyToExportGroupView()
        {
            InitializeComponent();
            DataContext = new CopyToExportGroupViewModel(false, false);
        }
    }
}
