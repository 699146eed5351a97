/*
 * Code-behind for the IMU direct processing view; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuDirectProcessing
{
    /// <summary>
    /// Interaction logic for ImuDirectProcessingView.xaml
    /// </summary>
    public partial class ImuDirectProcessingView : UserControl
    {
        public ImuDirectProcessingView()
        {
            InitializeComponent();
        }
    }
}
