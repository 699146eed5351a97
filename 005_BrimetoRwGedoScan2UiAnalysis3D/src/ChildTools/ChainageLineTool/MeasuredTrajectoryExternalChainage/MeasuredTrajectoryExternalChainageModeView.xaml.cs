/*
 * Code-behind for the design chainage mode view; it only loads its XAML content.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.MeasuredTrajectoryExternalChainage
{
    public partial class MeasuredTrajectoryExternalChainageModeView : UserControl
    {
        public MeasuredTrajectoryExternalChainageModeView()
        {
            InitializeComponent();
        }
    }
}
