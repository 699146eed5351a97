/*
 * Code-behind for the clearance profile selection view; it only loads the XAML.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Core.Controls.ClearanceProfileSelection
{
    public partial class ClearanceProfileSelectionView
    {
        public ClearanceProfileSelectionView()
        {
            InitializeComponent();
        }
    }
}
