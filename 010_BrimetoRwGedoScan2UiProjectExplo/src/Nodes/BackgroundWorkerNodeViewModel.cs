/*
 * Tree node view model for a running background job. It shows a progress value and offers a
 * command that cancels the job through the CancellationTokenSource passed to its constructor. The
 * node cannot be selected. The cancel command is created on first access and is enabled only while
 * a token source exists and cancellation has not yet been requested. After a cancel, the command
 * re-queries that state so the bound control becomes disabled.
 */
using System;
using System.Threading;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes
{
    /// <summary>
    ///     A tree node that represents the state of a running background job.
    /// </summary>
    public class BackgroundWorkerNodeViewModel : TreeViewItemViewModel
    {
        private readonly CancellationTokenSource _cts;

        private DelegateCommand _cancelCommand;

        private int _progress;

        /// <summary>
        ///     Initializes a new instance of the <see cref="BackgroundWorkerNodeViewModel" /> class.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="cts">The CTS.</param>
        public BackgroundWorkerNodeViewModel(string header, CancellationTokenSource cts)
            :
            base(header)
        {
            CanBeSelected = false;
            _cts = cts;
        }

        /// <summary>
        ///     Gets or sets the progress.
        /// </summary>
        /// <value>The progress.</value>
        public int Progress
        {
            get => _progress;
            set
            {
                if (_progress != value)
                {
                    _progress = value;
                    OnPropertyChanged(nameof(Progress));
                }
            }
        }

        /// <summary>
        ///     Gets the cancel command.
        /// </summary>
        /// <value>The cancel command.</value>
        public DelegateCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(_ => Cancel(),
            _ => CanCancel(), nameof(CancelCommand)));

        private void Cancel()
        {
            if (!_cts.IsCancellationRequested)
            {
                _cts.Cancel();
            }

            // Refreshes the command's enabled state; without this, the control would stay enabled
            // after the token was cancelled.
            _cancelCommand.RaiseCanExecuteChanged();
        }

        private bool CanCancel()
        {
            return _cts != null && !_cts.IsCancellationRequested;
        }
    }
}
