/*
 * Dialog around a WagonEditorViewModel: type, length, offsets and bogie axles of one wagon with a
 * drawing of it. The view model's OK command closes it with a true result.
 */
using System;
using System.Windows;

namespace Brimeto.Rw.Wpf.Core.Windows.WagonEditor
{
    public partial class WagonEditorDialog
    {
        public WagonEditorDialog(WagonEditorViewModel viewModel, Window owner)
        {
            InitializeComponent();
            Owner = owner ?? Application.Current.MainWindow;
            DataContext = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
        }
    }
}
