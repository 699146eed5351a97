/*
 * Drives a two-page dialog: preprocessing settings first, then GNSS statistics, with
 * ShowGnssStatistics choosing the page. Continue switches to statistics and refreshes the
 * reference points. Back returns to the settings only while CanPreprocess is true, and setting
 * CanPreprocess to false forces the statistics page. The busy state of the statistics view model
 * is forwarded as IsBusy.
 */
using System.ComponentModel;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Preprocessing;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.GNSSStatistics
{
    public class GnssPreprocessingDialogViewModel : ViewModelBase
    {
        private bool _showGnssStat;
        private CommandBase _continueCommand;
        private CommandBase _backCommand;
        private bool _canPreprocess;

        public bool IsBusy => GnssStatistics.IsBusy;

        public PreprocessingSettingsViewModel Preprocessing { get; }

        public GnssStatisticsViewModel GnssStatistics { get; }

        public bool ShowGnssStatistics
        {
            get => _showGnssStat;
            set
            {
                if (_showGnssStat != value)
                {
                    _showGnssStat = value;
                    OnPropertyChanged(nameof(this.ShowGnssStatistics));
                }
            }
        }

        public bool CanPreprocess
        {
            get => _canPreprocess;
            set
            {
                if (_canPreprocess == value)
                {
                    return;
                }

                _canPreprocess = value;
                // Turning preprocessing off forces the statistics page, and BackCanExecute then
                // also returns false.
                if (!value)
                {
                    ShowGnssStatistics = true;
                }
                OnPropertyChanged(nameof(CanPreprocess));
            }
        }

        public GnssPreprocessingDialogViewModel(ImportedRawData rawData)
        {
            Preprocessing = new PreprocessingSettingsViewModel(rawData, null, false, true);
            this.GnssStatistics = new GnssStatisticsViewModel(rawData);
            this.GnssStatistics.PropertyChanged += OnGnssStatisticsChanged;
            ShowGnssStatistics = false;
            // Changing CanPreprocess from its default false to true raises its notification.
            // ShowGnssStatistics stays false and raises none.
            CanPreprocess = true;
        }

        private void OnGnssStatisticsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(GnssStatistics.IsBusy))
            {
                // When the statistics work finishes, the pause editor of the settings page is
                // refreshed before IsBusy is announced again.
                if (!GnssStatistics.IsBusy)
                {
                    Preprocessing.UpdatePauseEditor();
                }
                OnPropertyChanged(nameof(this.IsBusy));
            }
        }

        public CommandBase ContinueCommand => _continueCommand ?? (_continueCommand = new DelegateCommand(ContinueExecute, nameof(ContinueCommand)));

        private void ContinueExecute(object parameter)
        {
            ShowGnssStatistics = true;
            // Reference points are refreshed every time the statistics page is entered through
            // Continue.
            GnssStatistics.UpdateReferencePoints();
        }

        /// <summary>
        /// The command is created once on first access, and ListenOn links it to CanPreprocess of
        /// this view model.
        /// </summary>
        public CommandBase BackCommand => _backCommand ?? (_backCommand = new DelegateCommand(BackExecute, BackCanExecute, nameof(BackCommand)).ListenOn<GnssPreprocessingDialogViewModel, bool>(
                  this, vm => vm.CanPreprocess));

        private bool BackCanExecute(object parameter)
        {
            return CanPreprocess;
        }

        private void BackExecute(object parameter)
        {
            ShowGnssStatistics = false;
        }
    }
}
