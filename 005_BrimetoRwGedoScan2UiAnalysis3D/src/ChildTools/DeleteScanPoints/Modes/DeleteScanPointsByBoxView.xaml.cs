/*
 * Code-behind for the box deletion mode view; it only loads the XAML-defined components.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.DeleteScanPoints.Modes
{
    public partial class DeleteScanPointsByBoxView : UserControl
    {
        public DeleteScanPointsByBoxView()
        {
            InitializeComponent();
        }
    }
}
