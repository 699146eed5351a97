/*
 * Hosts the tower editor in a modal window. The constructor builds a TowerEditorViewModel from the
 * given geometry and makes it the data context. The OK handler closes the window with a true
 * result only while that view model reports no validation errors.
 */
using System;
using System.Windows;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.TowerEditor;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.TowerEditor
{
    /// <summary>
    ///     Interaktionslogik für TowerEditorDialog.xaml
    /// </summary>
    public partial class TowerEditorDialog : Window
    {
        [Obsolete("Designer only")]
        public TowerEditorDialog()
        {
            this.InitializeComponent();
            this.ViewModel = new TowerEditorViewModel();
            this.DataContext = this.ViewModel;
        }

        public TowerEditorDialog(ScanGeometry originalGeometry)
        {
            this.InitializeComponent();
            this.ViewModel = new TowerEditorViewModel(originalGeometry);
            this.DataContext = this.ViewModel;
            this.Owner = Application.Current.MainWindow;
        }


        public TowerEditorViewModel ViewModel { get; }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // While errors exist, DialogResult stays unset and the window stays open.
            if (!this.ViewModel.HasErrors)
            {
                this.DialogResult = true;
            }
        }
    }
}
