/*
 * Dialog window code-behind. The OK button sets DialogResult to true, which closes a window opened
 * with ShowDialog and makes that call return true.
 */
using System.Windows;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ObjectRegistrationTool.LineExportDialog
{
    /// <summary>
    /// Interaction logic for LineExportDialogView.xaml
    /// </summary>
    public partial class LineExportDialogView : Window
    {
        public LineExportDialogView()
        {
            InitializeComponent();
        }

        private void OkButtonOnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
