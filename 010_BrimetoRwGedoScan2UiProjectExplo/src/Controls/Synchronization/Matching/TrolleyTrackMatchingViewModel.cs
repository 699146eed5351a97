/*
 * Holds one match item per trolley sync point, sorted by odometer and chained to its predecessor,
 * and checks them against a reference track on each Update. Update stores the track and builds an
 * odometer correction from the enabled items when the track is valid. It then lets every item
 * update itself and folds their warnings and errors into two flags. User edits on any item are
 * relayed through UserModification, and ResetUserModifications and CreateEditPointNoMap clear or
 * read the translations on the items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.GedoScan2.Core.Synchronization;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization.Absolute;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization.SyncPointEditor;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization.Matching
{
    public class TrolleyTrackMatchingViewModel : ViewModelBase
    {
        /// <summary>
        /// Last track passed to Update; null until then, or when null was passed.
        /// </summary>
        private BSplineTrackWithSyncPoints _trackWithSyncPoints;
        private bool _hasWarnings;
        private bool _hasErrors;

        /// <summary>
        /// Create a new instance of <see cref="TrolleyTrackMatchingViewModel"/> form a TrolleyData object.
        /// </summary>
        /// <param name="trolleyData">TrolleyData to use as init source for synchronization points.</param>
        public TrolleyTrackMatchingViewModel(TrolleyData trolleyData)
            : this(trolleyData.SynchronizationItems
                .Select(s => new SynchronizationPoint(s)))
        {
        }

        /// <summary>
        /// Create a new instance of <see cref="TrolleyTrackMatchingViewModel"/> with a sequence of synchronization points.
        /// </summary>
        /// <param name="trolleySynchronizationPoints">Sequence of <see cref="SynchronizationPoint"/> that are sync-points from a <see cref="TrolleyData"/> object.</param>
        public TrolleyTrackMatchingViewModel(IEnumerable<SynchronizationPoint> trolleySynchronizationPoints)
        {
            TrolleyTrackItems = InitializeItems(trolleySynchronizationPoints);

            foreach (var item in TrolleyTrackItems)
            {
                // Each item's event is forwarded with the item as sender, so listeners can tell
                // which item changed.
                item.UserModification += (s, args) => UserModification?.Invoke(s, args);
            }
        }

        /// <summary>
        /// Gets the track with the sync-points to measurements assigned.
        /// </summary>
        public BSplineTrackWithSyncPoints TrackWithSyncPoints
        {
            get => _trackWithSyncPoints;
            private set
            {
                // Reference comparison: passing the same track instance again raises no
                // PropertyChanged.
                if (!ReferenceEquals(_trackWithSyncPoints, value))
                {
                    _trackWithSyncPoints = value;
                    OnPropertyChanged(nameof(TrackWithSyncPoints));
                }
            }
        }

        /// <summary>
        /// Gets an array of <see cref="TrolleyTrackMatchItem"/> that are represented to the user.
        /// </summary>
        public TrolleyTrackMatchItem[] TrolleyTrackItems { get; }

        /// <summary>
        /// Gets a value indicating whether warnings are raised.
        /// </summary>
        public bool HasWarnings
        {
            get => _hasWarnings;
            set
            {
                if (_hasWarnings != value)
                {
                    _hasWarnings = value;
                    OnPropertyChanged(nameof(HasWarnings));
                }
            }
        }

        /// <summary>
        ///  Gets a value indicating whether errors are raised.
        /// </summary>
        public bool HasErrors
        {
            get => _hasErrors;
            set
            {
                if (_hasErrors != value)
                {
                    _hasErrors = value;
                    OnPropertyChanged(nameof(HasErrors));
                }
            }
        }

        public event EventHandler<EventArgs> UserModification;

        public void Update(BSplineTrackWithSyncPoints trackWithSyncPoints)
        {
            var hasWarnings = false;
            var hasErrors = false;

            TrackWithSyncPoints = trackWithSyncPoints;

            OdometerCorrection oc = null;
            // Without a valid track no correction is built, and every item gets a null correction.
            if (trackWithSyncPoints is not null && trackWithSyncPoints.IsValid)
            {
                // Disabled items are left out of the correction but still receive it below. Each
                // enabled item contributes whatever its GetSyncPointOrTranslation returns.
                oc = new OdometerCorrection(TrolleyTrackItems
                    .Where(w => w.IsItemEnabled)
                    .Select(s => s.GetSyncPointOrTranslation()).ToArray(),
                    trackWithSyncPoints);
            }

            // Any single item with a warning or error sets the overall flag. The flags are
            // assigned after the loop, so each raises at most one change notification per Update.
            foreach (var t in TrolleyTrackItems)
            {
                t.Update(trackWithSyncPoints, oc);
                hasWarnings |= t.HasWarning;
                hasErrors |= t.HasError;
            }

            HasWarnings = hasWarnings;
            HasErrors = hasErrors;
        }

        /// <summary>
        /// Reset all user modifications to the default state.
        /// </summary>
        public void ResetUserModifications()
        {
            // Clears each item's translation and re-enables it. This method does not call Update,
            // so HasWarnings and HasErrors are not recomputed here.
            foreach (var item in TrolleyTrackItems)
            {
                item.Translation = default;
                item.IsItemEnabled = true;
            }
        }


        /// <summary>
        /// Create a mapping of sync-point number to edit point number.
        /// </summary>
        /// <returns>Dictionary of sync-point number to edit point number.</returns>
        public Dictionary<string, string> CreateEditPointNoMap()
        {
            var result = new Dictionary<string, string>();

            foreach (var item in TrolleyTrackItems)
            {
                // Only items with a translation appear: a disabled item maps to null and an
                // enabled one to its translation. For example, S1 translated to R7 gives S1 -> R7,
                // or S1 -> null once S1 is disabled. Two items with the same sync point display
                // value make Add throw ArgumentException.
                if (item.HasTranslation())
                {
                    var syncPointNumber = item.SyncPointDisplayValue;
                    var editPointNumber = item.IsItemEnabled ? item.TranslationDisplayValue : null;
                    result.Add(syncPointNumber, editPointNumber);
                }
            }
            return result;
        }

        private static TrolleyTrackMatchItem[] InitializeItems(IEnumerable<SynchronizationPoint> syncPoints)
        {
            // A null sequence gives an empty item array rather than failing.
            if (syncPoints == null)
            {
                return Array.Empty<TrolleyTrackMatchItem>();
            }

            var result = new List<TrolleyTrackMatchItem>();
            TrolleyTrackMatchItem previous = default;
            // ensure ascending order
            var orderedTrolleyDataItems = syncPoints.OrderBy(o => o.Odometer);
            // OrderBy is stable, so points with equal odometer keep their input order. Each new
            // item receives the previous item, and the first receives null.
            foreach (var item in orderedTrolleyDataItems)
            {
                var current = new TrolleyTrackMatchItem(item, previous);
                result.Add(current);
                previous = current;
            }
            return result.ToArray();
        }
    }

    /// <summary>
    /// Design only view model.
    /// </summary>
    internal class DesignTimeViewModel : TrolleyTrackMatchingViewModel
    {
        /// <summary>
        /// Takes no arguments for the XAML designer and builds the items from the sample points
        /// below.
        /// </summary>
        [Obsolete("Designer only")]
        public DesignTimeViewModel()
            : base(Data)
        {

        }

        /// <summary>
        /// One sample of each sync item kind: a sync point, a chainage point number and a chainage
        /// value.
        /// </summary>
        private static readonly SynchronizationPoint[] Data = new[]
        {
            new SynchronizationPoint(new Brimeto.Rw.IO.Trolley.Items.TrolleySynchronizationPoint("S1", 1000, -4.321)),
            new SynchronizationPoint(new Brimeto.Rw.IO.Trolley.Items.TrolleyChainagePointNumber("S2", 3000, 0.123, Direction.Descending)),
            new SynchronizationPoint(new Brimeto.Rw.IO.Trolley.Items.TrolleyChainageValue(76.543, 6000, 50, Direction.Descending))
        };
    }
}
