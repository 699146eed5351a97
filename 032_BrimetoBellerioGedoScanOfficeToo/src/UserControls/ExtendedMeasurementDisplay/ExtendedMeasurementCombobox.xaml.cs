/*
 * Code-behind for the measurement mode combo box, which only loads the control's XAML content.
 */
using System.Windows.Controls;

namespace Brimeto.Bellerio.GedoScanOfficeTool.UserControls.ExtendedMeasurementDisplay
{
    public partial class ExtendedMeasurementCombobox : UserControl
    {
        public ExtendedMeasurementCombobox()
        {
            InitializeComponent();
        }
    }
}
