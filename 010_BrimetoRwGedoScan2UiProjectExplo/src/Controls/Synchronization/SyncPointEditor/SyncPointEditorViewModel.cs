/*
 * Backs the dialog that replaces a trolley sync item's point number with another reference point
 * number of the track. The constructor reads the item's own number and offers every unused and
 * used reference point number except that one through a filterable collection view. It also
 * preselects a given number. The selection, where null means no replacement, drives the reset
 * command and, through GetReplacement, a new item of the same kind that keeps the original's other
 * values.
 */
using System;
using System.ComponentModel;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.GedoScan2.Core.Synchronization;
using Brimeto.Rw.IO.Trolley.Items;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using System.Windows.Data;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization.SyncPointEditor
{
    public class SyncPointEditorViewModel : ViewModelBase
    {
        private CommandBase _resetCommand;
        private string _selectedReplacementPointNo;
        private string _filterText;

        [Obsolete("Designer is happier with an empty ctor")]
        public SyncPointEditorViewModel()
        {
        }

        public SyncPointEditorViewModel(ITrolleySynchronizationItem original, BSplineTrackWithSyncPoints trackWithSyncPoints, string selection)
        {
            // A null item throws here, and GetPointNo throws for kinds other than sync point and
            // chainage point number.
            TrolleyItem = original ?? throw new ArgumentNullException(nameof(original));
            PointNo = GetPointNo(original);
            TrackWithSyncPoints = trackWithSyncPoints;
            // A selection equal to the item's own number counts as no replacement.
            SelectedReplacementPointNo = (selection == PointNo) ? null : selection;

            // create the collection 
            var availableReplacements = GetAvailableReplacements(trackWithSyncPoints, PointNo);
            // The default view over the array is what FilterText filters.
            ReplacementsCollectionView = CollectionViewSource.GetDefaultView(availableReplacements);
        }

        public ITrolleySynchronizationItem TrolleyItem { get; }
        public string PointNo { get; }
        public BSplineTrackWithSyncPoints TrackWithSyncPoints { get; }
        public ICollectionView ReplacementsCollectionView { get; }

        public string FilterText
        {
            get => _filterText;
            set
            {
                if (_filterText != value)
                {
                    _filterText = value;
                    OnPropertyChanged(nameof(FilterText));
                    // Blank or whitespace-only text removes the filter and shows every number.
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        ReplacementsCollectionView.Filter = default;
                        return;
                    }

                    var s = value.Trim();
                    // The match is a case-insensitive substring test on the trimmed text; for
                    // example, " r1 " matches "R12" and "XR1".
                    bool Predicate(object obj) => obj.ToString().Contains(s, StringComparison.OrdinalIgnoreCase);

                    ReplacementsCollectionView.Filter = Predicate;
                }
            }
        }


        /// <summary>
        /// Gets or sets the point-number of the selected synchronization reference point.
        /// </summary>
        public string SelectedReplacementPointNo
        {
            get => _selectedReplacementPointNo;
            set
            {
                // Choosing the item's own number is stored as null, so a replacement equal to the
                // original is never kept.
                if (value == PointNo)
                {
                    _selectedReplacementPointNo = null;
                }
                else if (_selectedReplacementPointNo != value)
                {
                    _selectedReplacementPointNo = value;
                }
                else
                {
                    return;
                }

                OnPropertyChanged(nameof(SelectedReplacementPointNo));
                // Whether reset is available depends on the selection, so the command is
                // re-queried after every change.
                ResetCommand.RaiseCanExecuteChanged();
            }
        }

        public bool HasReplacement()
        {
            return SelectedReplacementPointNo is not null;
        }

        public ITrolleySynchronizationItem GetReplacement()
        {
            // With no selection this throws InvalidOperationException; HasReplacement tells
            // callers whether a selection exists.
            var sel = SelectedReplacementPointNo ?? throw new InvalidOperationException("no replacement selected");

            // The new item keeps the timestamp, the odometer and, for chainage point numbers, the
            // direction; only the point number changes.
            if (TrolleyItem is TrolleySynchronizationPoint tsp)
            {
                return new TrolleySynchronizationPoint(sel, tsp.TimeStamp, tsp.Odometer);
            }

            if (TrolleyItem is TrolleyChainagePointNumber tcpn)
            {
                return new TrolleyChainagePointNumber(
                    sel,
                    tcpn.TimeStamp,
                    tcpn.Odometer,
                    tcpn.ChainageDirection);
            }

            throw new InvalidProgramException(TrolleyItem.GetType().Name);
        }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public CommandBase ResetCommand => _resetCommand
            ?? (_resetCommand = new DelegateCommand(ResetExecute, ResetCanExecute, nameof(ResetCommand)));

        private bool ResetCanExecute(object parameter)
        {
            return SelectedReplacementPointNo is not null;
        }

        private void ResetExecute(object parameter)
        {
            SelectedReplacementPointNo = null;
        }

        private static string GetPointNo(ITrolleySynchronizationItem item)
        {
            if (item is TrolleySynchronizationPoint tsp)
            {
                return tsp.PointNumber;
            }

            if (item is TrolleyChainagePointNumber tcp)
            {
                return tcp.PointNumber;
            }

            throw new ArgumentException($"invalid type {item.GetType().Name}");
        }

        private static string[] GetAvailableReplacements(BSplineTrackWithSyncPoints twsp, string except)
        {
            var replacements = new System.Collections.Generic.List<string>();
            // Unused reference point numbers come first, then those already used for
            // synchronization, and every copy of the item's own number is then removed. For
            // example, unused R1, R2 and used S1, S2 with own number S1 give R1, R2, S2. The track
            // must not be null, since its key collections are read directly.
            replacements.AddRange(twsp.UnusedReferencePoints.Keys);
            replacements.AddRange(twsp.SynchronizationReferencePoints.Keys);
            replacements.RemoveAll(r => r == except);
            return replacements.ToArray();
        }
    }
}
