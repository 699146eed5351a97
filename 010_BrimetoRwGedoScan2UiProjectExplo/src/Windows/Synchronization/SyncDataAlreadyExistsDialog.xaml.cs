/*
 * Asks how to proceed when synchronized data already exists and reports the choice as a
 * SyncExistsDialogResult. The static ShowDialog builds the window, shows it modally and returns
 * Result, which each button handler sets before closing. Closing the window any other way yields
 * Cancel. Replacing is offered only when scans are not in use.
 */
using System;
using System.Windows;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Synchronization
{
    /// <summary>
    /// Interaktionslogik für SyncDataAlreadyExistsDialog.xaml
    /// </summary>
    public partial class SyncDataAlreadyExistsDialog : Window
    {
        /// <summary>
        /// Show a dialog that informs the user that synchronized data already exists
        /// </summary>
        public static SyncExistsDialogResult ShowDialog(bool scansAreInUse)
        {
            var dialog = new SyncDataAlreadyExistsDialog(scansAreInUse);
            // A false or null result, such as from closing the window, maps to Cancel.
            if (!dialog.ShowDialog().GetValueOrDefault())
            {
                return SyncExistsDialogResult.Cancel;
            }

            return dialog.Result;
        }

        [Obsolete("CTOR for designer only")]
        public SyncDataAlreadyExistsDialog()
        {
            this.InitializeComponent();
            this.Result = SyncExistsDialogResult.Cancel;
        }

        private SyncDataAlreadyExistsDialog(bool scansAreInUse)
        {
            this.InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            this.ScansAreInUse = scansAreInUse;
            this.Result = SyncExistsDialogResult.Cancel;
            // The window is its own data context, so bindings can read ScansAreInUse and
            // CanDeleteScans.
            this.DataContext = this;
        }

        public bool ScansAreInUse { get; }
        public bool CanDeleteScans => !this.ScansAreInUse;
        public SyncExistsDialogResult Result { get; private set; }

        private void StoreIntoNewMeasurementButtonOnClick(object sender, RoutedEventArgs e)
        {
            this.Result = SyncExistsDialogResult.StoreIntoNewMeasurement;
            this.DialogResult = true;
        }

        private void ReplaceButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Replacing would delete scans, so it is refused with an exception while they are in
            // use.
            if (!this.CanDeleteScans)
            {
                throw new InvalidOperationException("Replace button should be disabled");
            }

            this.Result = SyncExistsDialogResult.ReplaceExisting;
            this.DialogResult = true;
        }
    }
}
