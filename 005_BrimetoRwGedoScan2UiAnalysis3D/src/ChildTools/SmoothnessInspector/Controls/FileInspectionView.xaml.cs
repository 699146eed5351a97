/*
 * Code-behind for a WPF user control whose layout comes entirely from its XAML markup; it adds no
 * logic.
 */
using System.Windows.Controls;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.SmoothnessInspector.Controls
{
    /// <summary>
    /// Interaction logic for FileInspectionView.xaml
    /// </summary>
    public partial class FileInspectionView : UserControl
    {
        public FileInspectionView()
        {
            // Builds the control tree from the XAML markup.
            InitializeComponent();
        }
    }
}
