/*
 * Code-behind that only loads the XAML of the delete-scan-points view.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.DeleteScanPoints
{
    /// <summary>
    /// Interaction logic for DeleteScanPointsToolView.xaml
    /// </summary>
    public partial class DeleteScanPointsToolView : UserControl
    {
        public DeleteScanPointsToolView()
        {
            InitializeComponent();
        }
    }
}
