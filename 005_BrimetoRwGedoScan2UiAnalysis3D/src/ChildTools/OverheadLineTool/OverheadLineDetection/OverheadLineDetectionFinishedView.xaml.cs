/*
 * Code-behind for the finished-detection view; the constructor just loads its XAML markup and adds
 * no behaviour.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineDetection
{
    /// <summary>
    /// Interaction logic for OverheadLineDetectionFinishedView.xaml
    /// </summary>
    public partial class OverheadLineDetectionFinishedView : UserControl
    {
        public OverheadLineDetectionFinishedView()
        {
            InitializeComponent();
        }
    }
}
