/*
 * Code-behind for the point display control, which only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.PlatformDetector.PointDisplay
{
    public partial class PointDisplayView : UserControl
    {
        public PointDisplayView()
        {
            InitializeComponent();
        }
    }
}
