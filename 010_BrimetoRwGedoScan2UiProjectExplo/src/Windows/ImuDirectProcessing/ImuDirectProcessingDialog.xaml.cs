/*
 * Dialog hosting IMU direct processing; OK sets DialogResult to true, which closes a window opened
 * with ShowDialog and returns true to its caller.
 */
using System.Windows;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuDirectProcessing
{
    /// <summary>
    /// Interaction logic for ImuDirectProcessingDialog.xaml
    /// </summary>
    public partial class ImuDirectProcessingDialog : Window
    {
        public ImuDirectProcessingDialog()
        {
            InitializeComponent();
        }

        private void OkButtonOnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
