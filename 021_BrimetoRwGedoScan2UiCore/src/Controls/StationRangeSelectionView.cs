/*
 * Code-behind for the station range selection view, which only loads its XAML-defined content.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Core.Controls
{
    /// <summary>
    /// Interaction logic for StationRangeSelectionView.xaml
    /// </summary>
    public partial class StationRangeSelectionView
    {
        public StationRangeSelectionView()
        {
            InitializeComponent();
        }
    }
}
