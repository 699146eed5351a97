/*
 * Code-behind of the parent-measurement view; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements
{
    /// <summary>
    /// Interaction logic for ParentMeasurementNodeView.xaml
    /// </summary>
    public partial class ParentMeasurementNodeView : UserControl
    {
        #region Constructors

        public ParentMeasurementNodeView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
