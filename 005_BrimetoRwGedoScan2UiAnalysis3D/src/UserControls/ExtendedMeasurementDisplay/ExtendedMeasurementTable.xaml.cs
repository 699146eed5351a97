/*
 * Code-behind for the extended measurement table control; constructing it only loads its XAML
 * layout.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.UserControls.ExtendedMeasurementDisplay
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ExtendedMeasurementTable.xaml
    /// </summary>
    public partial class ExtendedMeasurementTable : UserControl
    {
        public ExtendedMeasurementTable()
        {
            this.InitializeComponent();
        }
    }
}
