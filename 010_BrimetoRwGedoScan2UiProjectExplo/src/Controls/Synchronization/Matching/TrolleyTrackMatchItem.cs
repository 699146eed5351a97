/*
 * Wraps one trolley synchronization point as a row in a matching list, chained to the row before
 * it so that odometer differences can be computed. Update checks the point, or the replacement the
 * user picked for it, against a computed track. It records a track error, a missing match or the
 * matching track point, and then works out rail length, scale and odometer error relative to the
 * nearest enabled earlier row. Rows must be updated in order from first to last, because each row
 * reads its predecessor's TrueOdometerRailLength. Enabling, disabling or replacing a point raises
 * UserModification, and the following row listens to it so its predecessor and delta refresh.
 */
using System;
using System.Linq;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.GedoScan2.Core.Synchronization;
using Brimeto.Rw.GedoScan2.Core.Synchronization.Errors;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization.SyncPointEditor;
using Brimeto.Rw.IO.BinaryStreams.Scans;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.IO.Trolley.Items;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization.Matching
{
    // ReSharper disable once UnusedMember.Global
    public class TrolleyTrackMatchItem : ViewModelBase
    {
        // Warn users when difference between odometers is just 5% or smaller.
        public const double LowScaleWarningThreshold = 0.95;
       
        // Warn users when difference between odometers is just 5% or bigger.
        public const double HighScaleWarningThreshold = 1.05;

        private SynchronizationPoint _matchingSynchronizationPoint;
        private BSplineTrackWithSyncPoints _trackWithSyncPoints;
        private SynchronizationPointError _error;
        private double? _trueOdometerRailLength;
        private double? _deltaOdometerRailLength;
        private double? _odometerError;
        private double? _deltaScale;
        /// <summary>
        /// The direct predecessor exactly as passed in, even if it is disabled; PreviousItem skips
        /// disabled rows on top of this.
        /// </summary>
        private readonly TrolleyTrackMatchItem _previousItem;
        
        // ReSharper disable once NotAccessedField.Local - Actually it *is* used.
        private ITrolleySynchronizationItem _translation;
        private CommandBase _editSyncPointCommand;

        public TrolleyTrackMatchItem(SynchronizationPoint trolleySyncPoint)
            : this(trolleySyncPoint, previousItem: null)
        {
        }

        /// <summary>
        /// Rejects a point whose odometer equals the direct predecessor's within 1e-10 m. It also
        /// rejects a point whose identifier, ignoring case, already appears in the chain reached
        /// from previousItem.
        /// </summary>
        public TrolleyTrackMatchItem(SynchronizationPoint trolleySyncPoint, TrolleyTrackMatchItem previousItem)
        {
            if (trolleySyncPoint is null)
                throw new ArgumentNullException(nameof(trolleySyncPoint));

            SyncPoint = trolleySyncPoint;
            _previousItem = previousItem;

            if (previousItem is not null)
            {
                double odo = trolleySyncPoint.Odometer;

                if (Math.Abs(odo - previousItem.Odometer) < 1e-10)
                    throw new ArgumentException($"Duplicate synchronization point at {odo:F3}m");

                // Lets this row re-announce PreviousItem and DeltaOdometer when the row before it
                // is enabled, disabled or given a replacement.
                previousItem.UserModification += PreviousItemOnUserModification;
            }

            EnsureUniqueIdRecursive(trolleySyncPoint.Identifier, previousItem);
        }

        public SynchronizationPoint SyncPoint { get; }

        /// <summary>
        /// A point counts as identified by ID exactly when it has no chainage; only such rows can
        /// open the editor.
        /// </summary>
        public bool SyncPointHasId => !SyncPoint.Chainage.HasValue;

        public bool SyncPointHasChainage => SyncPoint.Chainage.HasValue;

        public string SyncPointDisplayValue
        {
            get
            {
                var unitDisplayStyle = UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.LinearDistance);
                return SyncPoint.ToString(unitDisplayStyle);
            }
        }

        public double Odometer => SyncPoint.Odometer;

        /// <summary>
        /// Skips disabled rows recursively, so for rows A, B (disabled), C the predecessor of C is
        /// A; null when no enabled earlier row exists.
        /// </summary>
        public TrolleyTrackMatchItem PreviousItem
        {
            get
            {
                TrolleyTrackMatchItem result = _previousItem;

                if (result?.IsItemEnabled == false)
                    result = result.PreviousItem;
                
                return result;
            }
        }

        /// <summary>
        /// Signed difference to the enabled predecessor, e.g. 150 − 100 = 50; null for the first
        /// enabled row.
        /// </summary>
        public double? DeltaOdometer => PreviousItem is not null
                                      ? Odometer - PreviousItem.Odometer
                                      : (double?)null;

        private bool _isItemEnabled = true;

        public bool IsItemEnabled
        {
            get => _isItemEnabled;
            set
            {
                // Besides refreshing this row, raising UserModification tells the next row that
                // its PreviousItem may now be a different row.
                if (_isItemEnabled != value)
                {
                    _isItemEnabled = value;
                    OnPropertyChanged(nameof(IsItemEnabled));
                    OnPropertyChanged(nameof(SyncPointDisplayValue));
                    OnPropertyChanged(nameof(HasError));
                    OnPropertyChanged(nameof(HasWarning));
                    UserModification?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        
        public ITrolleySynchronizationItem Translation
        {
            get => _translation;
            // Notifies even when the same value is assigned again, so the next row always
            // refreshes.
            set
            {
                _translation = value;
                OnPropertyChanged(nameof(Translation));
                OnPropertyChanged(nameof(TranslationDisplayValue));
                UserModification?.Invoke(this, EventArgs.Empty);
            }
        }
        
        public string TranslationDisplayValue
        {
            get
            {
                var unitDisplayStyle = UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.LinearDistance);
                // Always use SyncPointOrTranslation  but update name
                return GetSyncPointOrTranslation().ToString(unitDisplayStyle);
            }
        }

        public event EventHandler<EventArgs> UserModification;

        private void PreviousItemOnUserModification(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(PreviousItem));
            OnPropertyChanged(nameof(DeltaOdometer));
        }
        
        public SynchronizationPoint MatchingSynchronizationPoint
        {
            get => _matchingSynchronizationPoint;
            private set
            {
                _matchingSynchronizationPoint = value;
                OnPropertyChanged(nameof(MatchingSynchronizationPoint));
                OnPropertyChanged(nameof(HasMatch));
            }
        }

        public bool HasMatch => MatchingSynchronizationPoint is not null;

        public BSplineTrackWithSyncPoints TrackWithSyncPoints
        {
            get => _trackWithSyncPoints;
            set
            {
                if (!ReferenceEquals(_trackWithSyncPoints, value))
                {
                    _trackWithSyncPoints = value;
                    OnPropertyChanged(nameof(TrackWithSyncPoints));
                    OnPropertyChanged(nameof(HasTrack));
                }
            }
        }

        public bool HasTrack => TrackWithSyncPoints is not null;

        public SynchronizationPointError Error
        {
            get => _error;
            private set
            {
                if (!ReferenceEquals(_error, value))
                {
                    _error = value;
                    OnPropertyChanged(nameof(Error));
                    OnPropertyChanged(nameof(HasError));
                    OnPropertyChanged(nameof(HasTrack));
                }
            }
        }

        /// <summary>
        /// Errors of disabled rows are hidden, although Update leaves a NotMatched error on them
        /// when there is no track.
        /// </summary>
        public bool HasError => IsItemEnabled && Error is not null;

        /// <summary>
        /// Warns when the scale is at or beyond either threshold: 1.04 gives no warning, while 1.06
        /// or 0.95 does.
        /// </summary>
        public bool HasWarning => IsItemEnabled
                               && DeltaScale is { } scale
                               && (scale <= LowScaleWarningThreshold || scale >= HighScaleWarningThreshold);

        public double? TrueOdometerRailLength
        {
            get => _trueOdometerRailLength;
            set
            {
                _trueOdometerRailLength = value;
                OnPropertyChanged(nameof(TrueOdometerRailLength));
            }
        }

        public double? DeltaOdometerRailLength
        {
            get => _deltaOdometerRailLength;
            private set
            {
                _deltaOdometerRailLength = value;
                OnPropertyChanged(nameof(DeltaOdometerRailLength));
            }
        }

        public double? OdometerError
        {
            get => _odometerError;
            set
            {
                _odometerError = value;
                OnPropertyChanged(nameof(OdometerError));
            }
        }

        public double? DeltaScale
        {
            get => _deltaScale;
            private set
            {
                _deltaScale = value;
                OnPropertyChanged(nameof(DeltaScale));
            }
        }

        /// <summary>
        /// Checks run in a fixed order. No track gives NotMatched, even for disabled rows. A
        /// disabled row is cleared without an error. An error the track reports for this point, or
        /// for its replacement, wins next. If no track point has the same identifier, the row gets
        /// HasZeroLength. Only after a match are rail length and scale computed.
        /// </summary>
        public void Update(BSplineTrackWithSyncPoints trackWithSyncPoints, OdometerCorrection odometerCorrection)
        {
            TrackWithSyncPoints = trackWithSyncPoints;

            if (trackWithSyncPoints is null)
            {
                SynchronizationPointError error = new SynchronizationPointError(SyncPoint, InvalidSynchronizationPointReason.NotMatched);
                Reset(error);
                return;
            }

            if (!IsItemEnabled)
            {
                Reset(null);
                return;
            }

            // Looks for the replacement point when one is set, so a replaced point is judged by
            // its replacement.
            SynchronizationPointError foundError = trackWithSyncPoints.Errors
                                                                      .FirstOrDefault(f => f.SynchronizationPoint.Equals(GetSyncPointOrTranslation()));
            if (foundError is not null)
            {
                Reset(foundError);
                return;
            }

            SynchronizationPoint foundMatch = trackWithSyncPoints.SynchronizationPoints.FirstOrDefault(IsMatch);

            if (foundMatch is null)
            {
                Reset(new SynchronizationPointError(GetSyncPointOrTranslation(), InvalidSynchronizationPointReason.HasZeroLength));
                return;
            }

            Reset(null);
            MatchingSynchronizationPoint = foundMatch;

            // Without an odometer correction, no rail length is known and the scale fields below
            // stay null.
            if (odometerCorrection is not null)
            {
                double railLength = odometerCorrection.Trolley2Spline(Odometer);
                TrueOdometerRailLength = railLength;
            }
            else
                TrueOdometerRailLength = null;

            // Calculate scale between two points.
            if (TrueOdometerRailLength.HasValue && PreviousItem?.TrueOdometerRailLength is not null)
            {
                // Example: predecessor odometer 100 and rail length 100, this row odometer 150 and
                // rail length 152. Position is −52, DeltaOdometerRailLength is 52 and DeltaScale
                // is 52 / 50 = 1.04. OdometerError is 50 − 52 = −2. DeltaOdometer is non-null here
                // because PreviousItem was just found non-null.
                double odoTrue1 = PreviousItem.TrueOdometerRailLength.Value;
                double odoTrue2 = TrueOdometerRailLength.Value;
                double position = odoTrue1 - odoTrue2; // rail_measured1 - rail_measured2

                DeltaOdometerRailLength = Math.Abs(position); // |rail_measured1 - rail_measured2|
                double relativePosition = position/DeltaOdometer!.Value; // (rail_measured1 - rail_measured2) / (rail_spline1 - rail_spline2)
                DeltaScale = Math.Abs(relativePosition);

                // odometer_error = delta_odometer - delta_rail_length
                OdometerError = Math.Abs(DeltaOdometer!.Value) - Math.Abs(position);
            }
            else
            {
                DeltaOdometerRailLength = null;
                DeltaScale = null;
                OdometerError = null;
            }
        }

        /// <summary>
        /// Compares identifiers ignoring case, using the replacement's identifier when one is set.
        /// </summary>
        private bool IsMatch(SynchronizationPoint synchronizationPoint)
        {
            string ownIdentifier = GetSyncPointOrTranslation().Identifier;
            string otherIdentifier = synchronizationPoint.Identifier;
            return string.Equals(ownIdentifier, otherIdentifier, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Clears every derived value so a row never shows a match or scale left over from an
        /// earlier Update.
        /// </summary>
        private void Reset(SynchronizationPointError error)
        {
            Error = error;
            MatchingSynchronizationPoint = null;
            TrueOdometerRailLength = null;
            DeltaOdometerRailLength = null;
            OdometerError = null;
            DeltaScale = null;
        }

        /// <summary>
        /// A disabled row needs no replacement, so it counts as handled; an enabled row needs a
        /// Translation.
        /// </summary>
        public bool HasTranslation()
        {
            return !IsItemEnabled || Translation is not null;
        }

        public ITrolleySynchronizationItem GetOriginalSyncItem()
        {
            return SyncPoint.Item;
        }

        /// <summary>
        /// Callers should check HasTranslation first, since an enabled row without a replacement
        /// throws.
        /// </summary>
        public ITrolleySynchronizationItem GetTranslatedSyncItem()
        {
            // If disabled always return null.
            if (!IsItemEnabled)
                return null!;

            // If enabled always return translation.
            if (Translation is not null)
                return Translation;

            throw new InvalidOperationException("no translation");
        }

        /// <summary>
        /// Builds a new SynchronizationPoint from the replacement on every call.
        /// </summary>
        public SynchronizationPoint GetSyncPointOrTranslation()
        {
            // If translation is changed return that version.
            if (Translation is not null)
                return new SynchronizationPoint(Translation);

            // Otherwise return the orignal.
            return SyncPoint;
        }

        /// <summary>
        /// Created once on first access and tied to HasTrack so its availability follows track
        /// changes.
        /// </summary>
        public CommandBase EditSyncPointCommand
        {
            get
            {
                return _editSyncPointCommand ??
                       (_editSyncPointCommand = new DelegateCommand(EditSyncPointExecute, EditSyncPointCanExecute)
                                                .ListenOn<TrolleyTrackMatchItem, bool>(this, vm => vm.HasTrack));
            }
        }

        /// <summary>
        /// Editing needs a track to pick replacements from and a point identified by ID rather than
        /// chainage.
        /// </summary>
        private bool EditSyncPointCanExecute(object parameter)
        {
            return HasTrack && SyncPointHasId;
        }

        /// <summary>
        /// Pre-fills the editor with the point number of the current replacement when it is one of
        /// the two point types that carry one.
        /// </summary>
        private void EditSyncPointExecute(object parameter)
        {
            string defaultPointNumber = null;
            if (Translation is TrolleySynchronizationPoint syncPoint)
                defaultPointNumber = syncPoint.PointNumber;
            if (Translation is TrolleyChainagePointNumber chainagePoint)
                defaultPointNumber = chainagePoint.PointNumber;

            // Open editor
            var dialog = new SyncPointEditorWindow(SyncPoint.Item, TrackWithSyncPoints, defaultPointNumber);
            // Modal dialog. Accepting with no replacement sets Translation to null and so restores
            // the original point. Either outcome raises UserModification.
            bool? dialogResult = dialog.ShowDialog();

            // User cancelled operation
            if (dialogResult != true)
                return;

            // Assign the chosen replacement
            Translation = dialog.HasReplacement
                        ? dialog.Replacement
                        : null;
        }

        /// <summary>
        /// The "!!" form marks rows without a match and shows the error reason, which is empty when
        /// none is set.
        /// </summary>
        public override string ToString()
        {
            string prefix = IsItemEnabled ? string.Empty : "[disabled] ";
            return MatchingSynchronizationPoint is null
                 ? $"{prefix}!! {SyncPointDisplayValue} @ odo={Odometer:F3} ERROR: {Error?.Reason}"
                 : $"{prefix}{SyncPointDisplayValue} @ odo={Odometer:F3} matches {TrueOdometerRailLength:F3}";
        }

        /// <summary>
        /// Walks backwards through enabled predecessors, comparing identifiers without regard to
        /// case; it stops at the start of the chain.
        /// </summary>
        private void EnsureUniqueIdRecursive(string id, TrolleyTrackMatchItem item)
        {
            if (item is null)
                return;

            if (String.Equals(id, item.SyncPoint.Identifier, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Synchronization point '" + id + "' is not unique");
            
            EnsureUniqueIdRecursive(id, item.PreviousItem);
        }
    }
}
