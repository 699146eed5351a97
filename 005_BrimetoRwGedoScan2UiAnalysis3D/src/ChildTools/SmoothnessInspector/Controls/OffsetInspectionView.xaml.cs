/*
 * Code-behind for the offset inspection WPF user control; its layout and bindings come from the
 * XAML.
 */
using System.Windows.Controls;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.SmoothnessInspector.Controls
{
    /// <summary>
    /// Interaction logic for OffsetInspectionView.xaml
    /// </summary>
    public partial class OffsetInspectionView : UserControl
    {
        public OffsetInspectionView()
        {
            // Builds the control tree from the XAML markup.
            InitializeComponent();
        }
    }
}
