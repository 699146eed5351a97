/*
 * Code-behind for the measurement metadata panel; the constructor only loads the XAML markup.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Metadata
{
    /// <summary>
    /// Interaction logic for MeasurementMetadataView.xaml
    /// </summary>
    public partial class MeasurementMetadataView : UserControl
    {
        public MeasurementMetadataView()
        {
            InitializeComponent();
        }
    }
}
