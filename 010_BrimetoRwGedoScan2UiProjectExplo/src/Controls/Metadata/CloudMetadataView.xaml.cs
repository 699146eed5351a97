/*
 * Code-behind for the cloud metadata panel; the constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Metadata
{
    /// <summary>
    /// Interaction logic for CloudMetadataView.xaml
    /// </summary>
    public partial class CloudMetadataView : UserControl
    {
        public CloudMetadataView()
        {
            InitializeComponent();
        }
    }
}
