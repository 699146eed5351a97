/*
 * Edits or creates a template in a dialog that shows a name box, a list of column items and a
 * select-all check box. The add constructor ticks select-all; the edit constructor passes the
 * existing template to the view model. OK closes only when the view model holds a non-empty name
 * and a ticked column, and callers then read the name through TemplateName.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Brimeto.Rw.Core.Track;

namespace Brimeto.Rw.Wpf.Core.Windows.ExportGenericCsv
{
    /// <summary>
    /// Interaction logic for SelectHeaderDialog.xaml
    /// </summary>
    public partial class SelectHeaderDialog
    {
        public string TemplateName => _viewModel.TemplateName;

        private readonly SelectHeaderDialogViewModel _viewModel;


        public SelectHeaderDialog(string templatePath, Window owner)
        {
            InitializeComponent();

            Owner = owner ?? Application.Current.MainWindow;
            DataContext  = _viewModel = new SelectHeaderDialogViewModel(templatePath);
            KeyDown += OnKeyDown;

            //select all items
            chkAll.IsChecked = true;
        }

        public SelectHeaderDialog(string templatePath, Window owner, GenericCsvExportTemplate template)
        {
            InitializeComponent();

            Owner = owner ?? Application.Current.MainWindow;
            DataContext  = _viewModel = new SelectHeaderDialogViewModel(templatePath, template);
            KeyDown += OnKeyDown;
            // Ticks select-all only when the template has exactly one column per ExportHeaderType
            // name. For example, N names and N columns tick it, while N-1 columns do not.
            if (Enum.GetNames(typeof(ExportHeaderType)).Length == template.Columns.Count)
            {
                chkAll.IsChecked = true;
            }
        }

        void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Copies the text box straight into the view model when Return is pressed, so the
                // name is current even before the box loses focus.
                _viewModel.TemplateName = txtTemplateName.Text;
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty name, or no ticked column (OkCommand then saves nothing), keeps the dialog
            // open without setting a result.
            if (string.IsNullOrEmpty(_viewModel.TemplateName) || !_viewModel.OkCommand.CanExecute(null))
            {
                return;
            }

            DialogResult = true;
        }

        private void ChkAll_OnClick(object sender, RoutedEventArgs e)
        {
            foreach (ExportItem item in _viewModel.Items)
            {
                // Each entry is cast to ExportItem. An indeterminate check box state counts as
                // unchecked.
                item.IsSelected = chkAll.IsChecked ?? false;
            }
        }
    }
}
