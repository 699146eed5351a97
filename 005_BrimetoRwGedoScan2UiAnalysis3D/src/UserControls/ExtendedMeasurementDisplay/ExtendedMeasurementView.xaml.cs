/*
 * Code-behind for the extended measurement view control; constructing it only loads its XAML
 * layout.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.UserControls.ExtendedMeasurementDisplay
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ExtendedMeasurementView.xaml
    /// </summary>
    public partial class ExtendedMeasurementView : UserControl
    {
        public ExtendedMeasurementView()
        {
            this.InitializeComponent();
        }
    }
}
