/*
 * Code-behind for the preview control of a selected local point; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.LocalPoint
{
    /// <summary>
    /// Interaction logic for SelectedLocalPointPreview.xaml
    /// </summary>
    public partial class SelectedLocalPointPreview : UserControl
    {
        public SelectedLocalPointPreview()
        {
            InitializeComponent();
        }
    }
}
