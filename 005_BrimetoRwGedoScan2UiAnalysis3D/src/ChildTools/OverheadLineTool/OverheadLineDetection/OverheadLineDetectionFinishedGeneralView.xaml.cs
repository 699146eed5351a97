/*
 * Code-behind for the general view of a finished detection; its constructor only loads the XAML
 * markup and has no logic of its own.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineDetection
{
    /// <summary>
    /// Interaction logic for OverheadLineDetectionFinishedGeneralView.xaml
    /// </summary>
    public partial class OverheadLineDetectionFinishedGeneralView : UserControl
    {
        public OverheadLineDetectionFinishedGeneralView()
        {
            InitializeComponent();
        }
    }
}
