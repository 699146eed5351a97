/*
 * Code-behind for the detection settings view; its constructor only loads the XAML markup.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineDetection
{
    /// <summary>
    /// Interaction logic for OverheadLineDetectionView.xaml
    /// </summary>
    public partial class OverheadLineDetectionView : UserControl
    {
        public OverheadLineDetectionView()
        {
            InitializeComponent();
        }
    }
}
