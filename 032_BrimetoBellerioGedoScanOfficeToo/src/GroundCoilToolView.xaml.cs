/*
 * Code-behind for the coil tool view, which only loads its XAML content.
 */
using System.Windows.Controls;

namespace Brimeto.Bellerio.GedoScanOfficeTool
{
    public partial class GroundCoilToolView : UserControl
    {
        public GroundCoilToolView()
        {
            InitializeComponent();
        }
    }
}
