/*
 * Modal dialog that lists tracks through a TrackSelectionViewModel; after ShowDialog returns true,
 * the caller reads the chosen track from SelectedTrack.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Windows.TrackSelector {
    public partial class TrackSelectionDialog {
        [Obsolete("Designer only")]
        public TrackSelectionDialog() {
            InitializeComponent();
        }

        public TrackSelectionDialog(IEnumerable<ITrack> availableTracks, string title, Window owner = null) {
            InitializeComponent();

            // Without an explicit owner, the dialog centers on the application's main window.
            Owner = owner ?? Application.Current.MainWindow;
            Title = title ?? throw new ArgumentNullException(nameof(title));

            var vm = new TrackSelectionViewModel(availableTracks);
            DataContext = vm;
        }

        public ITrack SelectedTrack {
            get {
                var vm = DataContext as TrackSelectionViewModel;
                return vm?.SelectedTrack;
            }
        }

        private void OkClick(object sender, RoutedEventArgs e) {
            // guard OK button while no track is selected
            var vm = DataContext as TrackSelectionViewModel;
            // The bound OkCommand does nothing itself and only disables the button while nothing
            // is selected; this click handler is what closes the dialog, and it refuses to without
            // a selection.
            if (vm != null && vm.SelectedTrack == null) {
                return;
            }

            DialogResult = true;
        }
    }
}
