/*
 * Shows synchronization settings for preprocessed data in a modal window backed by
 * SynchronizationSettingsViewModel. While the window is open, the instance is recorded in the
 * static CurrentDialog. OK closes the window only when the view model reports IsValid.
 */
using System;
using System.Windows;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Synchronization
{
    /// <summary>
    ///     Interaktionslogik für SynchronizationSettingsDialog.xaml
    /// </summary>
    public partial class SynchronizationSettingsDialog : Window
    {
        /// <summary>
        /// Set by the data constructor and reset to null on close, so it holds the most recently
        /// constructed dialog. The designer constructor never sets it.
        /// </summary>
        internal static Window CurrentDialog;

        [Obsolete("CTOR for desinger only")]
        public SynchronizationSettingsDialog()
        {
            this.InitializeComponent();
        }

        public SynchronizationSettingsDialog(PreprocessedData preprocessedData)
        {
            this.InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            CurrentDialog = this;
            this.DataContext = new SynchronizationSettingsViewModel(preprocessedData);
        }

        public SynchronizationSettingsViewModel ViewModel => this.DataContext as SynchronizationSettingsViewModel;

        private void OkButtonOnClick(object sender, RoutedEventArgs e)
        {
            var viewModel = this.ViewModel;
            if (viewModel?.IsValid == true)
            {
                this.DialogResult = true;
            }
        }


        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            CurrentDialog = null;
        }
    }
}
