/*
 * Code-behind for the image import dialog: it creates its view model, keeps the dialog open while
 * validation fails, and ties copying images into the project to the stitching option.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImagesImport
{
    /// <summary>
    /// Interaction logic for ImportGedoImagesDialog.xaml
    /// </summary>
    public partial class ImportGedoImagesDialog : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ImportGedoImagesDialog"/> class.
        /// </summary>
        public ImportGedoImagesDialog()
        {
            InitializeComponent();
            // Owned by the main window, so the dialog stays in front of it.
            Owner = Application.Current.MainWindow;
            DataContext = new ImportGedoImagesViewModel();
        }

        /// <summary>
        /// Gets the view model.
        /// </summary>
        /// <value>The view model.</value>
        public ImportGedoImagesViewModel ViewModel => DataContext as ImportGedoImagesViewModel;

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as ImportGedoImagesViewModel;
            if (vm == null)
            {
                e.Handled = true;
                return;
            }

            // Every field is validated on OK; any error keeps the dialog open, otherwise setting
            // DialogResult closes it with a true result.
            vm.ValidateAll();

            if (vm.HasErrors)
            {
                e.Handled = true;
                return;
            }

            DialogResult = true;
        }

        private void ChkStitching_CheckedChanged(object sender, RoutedEventArgs e)
        {
            var check = sender as CheckBox;

            // Stitching forces images to be copied into the project and locks that option;
            // unchecking only unlocks it and leaves the copy setting true.
            if (check?.IsChecked == true)
            {
                ViewModel.CopyImagesIntoProject = true;
                ViewModel.CopyImagesIntoProjectEnabled = false;
            }
            else
            {
                ViewModel.CopyImagesIntoProjectEnabled = true;
            }
        }
    }
}
