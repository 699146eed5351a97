/*
 * Code-behind for the measurement table control, which only loads its XAML content.
 */
using System.Windows.Controls;

namespace Brimeto.Bellerio.GedoScanOfficeTool.UserControls.ExtendedMeasurementDisplay
{
    public partial class ExtendedMeasurementTable : UserControl
    {
        public ExtendedMeasurementTable()
        {
            InitializeComponent();
        }
    }
}
