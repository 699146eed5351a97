/*
 * Shows the run-file import form owned by the main window, with a fresh view model as its data
 * context. OK validates every rule and closes with a true result only when no errors remain.
 * Cancel closes through IsCancel, and callers then read ViewModel.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImagesImport
{
    /// <summary>
    /// Interaction logic for ImportTerraImagesDialog.xaml
    /// </summary>
    public partial class ImportTerraImagesDialog : Window
    {
        public ImportTerraImagesDialog()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            DataContext = new ImportTerraImagesViewModel();
        }

        public ImportTerraImagesViewModel? ViewModel => DataContext as ImportTerraImagesViewModel;

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is not ImportTerraImagesViewModel vm)
            {
                e.Handled = true;
                return;
            }
            vm.ValidateAll();
            if (vm.HasErrors)
            {
                e.Handled = true;
                return;
            }
            // Setting DialogResult closes the modal window and returns true from ShowDialog.
            DialogResult = true;
        }
    }
}
