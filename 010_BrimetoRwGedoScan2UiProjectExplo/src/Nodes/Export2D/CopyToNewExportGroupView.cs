/*
 * Window that loads its XAML components and then binds to a new CopyToExportGroupViewModel, always
 * passing true first and forwarding onlyCreateExportGroup second.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Export2D
{
    public partial class CopyToNewExportGroupView : Window
    {
        public CopyToNewExportGroupView(bool onlyCreateExportGroup)
        {
            InitializeComponent();
            DataContext = new CopyToExportGroupViewModel(true,onlyCreateExportGroup);
        }
    }
}
