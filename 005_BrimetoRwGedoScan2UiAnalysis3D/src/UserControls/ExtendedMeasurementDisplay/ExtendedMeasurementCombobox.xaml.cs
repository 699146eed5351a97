/*
 * Code-behind for the extended measurement combo box control; constructing it only loads the
 * control's XAML layout.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.UserControls.ExtendedMeasurementDisplay
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ExtendedMeasurementCombobox.xaml
    /// </summary>
    public partial class ExtendedMeasurementCombobox : UserControl
    {
        public ExtendedMeasurementCombobox()
        {
            this.InitializeComponent();
        }
    }
}
