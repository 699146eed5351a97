/*
 * Window code-behind for the point edit dialog. The OK button sets DialogResult to true, which in
 * WPF closes a modally shown window and reports acceptance.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.UserControls.RegisteredPointList.EditPointsDialog
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for EditPointsDialog.xaml
    /// </summary>
    public partial class EditPointsDialog : Window
    {
        public EditPointsDialog()
        {
            this.InitializeComponent();
        }

        private void OkButtonOnClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
