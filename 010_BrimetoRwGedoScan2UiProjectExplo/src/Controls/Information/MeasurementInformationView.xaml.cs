/*
 * Code-behind for the measurement information panel; the constructor loads the XAML, and the
 * Loaded handler for a TextBoxWithUnit runs no code.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Information
{
    /// <summary>
    /// Interaction logic for MeasurementInformationView.xaml
    /// </summary>
    public partial class MeasurementInformationView : UserControl
    {
        public MeasurementInformationView()
        {
            InitializeComponent();
        }

        private void TextBoxWithUnit_Loaded(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
