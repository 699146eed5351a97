/*
 * Modal dialog around SyncPointEditorViewModel that exposes the chosen replacement to its caller
 * after ShowDialog.
 */
using System.Linq;
using System.Windows;
using Brimeto.Rw.GedoScan2.Core.Synchronization;
using Brimeto.Rw.IO.Trolley;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization.SyncPointEditor
{
    public partial class SyncPointEditorWindow : Window
    {
        private readonly SyncPointEditorViewModel _vm;

        [System.Obsolete("Designer only")]
        public SyncPointEditorWindow()
        {
            InitializeComponent();
        }

        public SyncPointEditorWindow(ITrolleySynchronizationItem original, BSplineTrackWithSyncPoints track, string selection)
        {
            InitializeComponent();

            // The currently active window becomes the owner; First throws
            // InvalidOperationException if no window is active.
            Owner = Application.Current.Windows.OfType<Window>().First(f => f.IsActive);
            _vm = new SyncPointEditorViewModel(original, track, selection);
            DataContext = _vm;
        }

        public bool HasReplacement => _vm.HasReplacement();

        /// <summary>
        /// Throws when nothing is selected; HasReplacement tells whether it can be read.
        /// </summary>
        public ITrolleySynchronizationItem Replacement => _vm.GetReplacement();

        private void OkButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true closes the dialog and makes ShowDialog return true.
            DialogResult = true; ;
        }
    }
}
