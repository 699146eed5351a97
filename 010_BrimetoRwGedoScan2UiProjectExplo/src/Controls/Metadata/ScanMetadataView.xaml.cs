/*
 * Code-behind for the scan metadata panel; the constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Metadata
{
    /// <summary>
    /// Interaction logic for ScanMetadataView.xaml
    /// </summary>
    public partial class ScanMetadataView : UserControl
    {
        public ScanMetadataView()
        {
            InitializeComponent();
        }
    }
}
