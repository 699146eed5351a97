/*
 * Holds the tracks offered for selection and the current choice, and raises change notifications
 * so the dialog's list and OK button follow it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Windows.TrackSelector {
    public class TrackSelectionViewModel : ViewModelBase {
        private ITrack _selectedTrack;
        private CommandBase _okCommand;

        public TrackSelectionViewModel(IEnumerable<ITrack> tracks) {
            if (tracks == null) {
                throw new ArgumentNullException(nameof(tracks));
            }

            Tracks = new ObservableCollection<ITrack>(tracks);
            // Because an empty list is rejected, the first track is always preselected and OK
            // starts out enabled.
            if (Tracks.Count == 0) {
                throw new ArgumentException("no tracks given");
            }

            _selectedTrack = Tracks.FirstOrDefault();
        }

        public ObservableCollection<ITrack> Tracks { get; }

        public ITrack SelectedTrack {
            get => _selectedTrack;
            set {
                // Notifying only on a real change avoids redundant updates when the list writes
                // back the same item.
                if (_selectedTrack != value) {
                    _selectedTrack = value;
                    OnPropertyChanged(nameof(SelectedTrack));
                }
            }
        }

        /// <summary>
        /// Created on first access. Its execute action is empty, so it serves only to enable OK
        /// while SelectedTrack is not null, with ListenOn tying its CanExecute to that property.
        /// </summary>
        public CommandBase OkCommand => _okCommand ?? (_okCommand =
            new DelegateCommand(_ => { }, OkCanExecute, "OkCommand").ListenOn(this, vm => vm.SelectedTrack));

        private bool OkCanExecute(object parameter) {
            return SelectedTrack != null;
        }
    }
}
