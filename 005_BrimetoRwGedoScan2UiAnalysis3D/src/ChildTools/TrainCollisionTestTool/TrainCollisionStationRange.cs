/*
 * Keeps a start and end position on a reference track, where the evaluated track infos (StartInfo,
 * EndInfo) hold the range and the Station fields are kept in step with them. UpdateTracks must run
 * first: it sets ReferenceTrack and the outer bounds _minInfo and _maxInfo from the overlap with a
 * second track. Setting either station evaluates it on the track, moves the other end away to keep
 * a minimum gap, and broadcasts the interval on TrackMessageBus. Interval selections from other
 * senders clip the range without being re-broadcast. Every change raises the property
 * notifications and StationRangeChanged.
 */
using System;
using System.Windows.Input;
using FluentValidation;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrainCollisionTestTool
{
    public class TrainCollisionStationRange : ValidatableViewModelBase<TrainCollisionStationRange>
    {
        /// <summary>
        /// Gap in internal station units that SetSelectionStart and SetSelectionEnd try to keep
        /// between the two ends.
        /// </summary>
        private const double SelectionLengthMin = 1.0;
        /// <summary>
        /// The shared range must be longer than this to pass validation.
        /// </summary>
        private const double RangeLengthMin = 0.1;

        internal void UpdateTracks(BSplineTrack referenceTrack, BSplineTrack otherTrack)
        {
            if (referenceTrack is null || otherTrack is null ||
                !referenceTrack.TryGetSharedLocalRange(otherTrack, true, out var minLocalInfo,
                    out var maxLocalInfo, out _))
            {
                // One or both tracks do not exist or cannot be compared
                ReferenceTrack = null;
                // ReferenceTrack is already null here, so these setters fail to evaluate and clear
                // StartInfo and EndInfo, which makes IsValid false.
                StartStation = default;
                EndStation = default;

                _minInfo = null;
                _maxInfo = null;

                RaiseStationPropertiesChanged();
                OnPropertyChanged(nameof(ChainageLine));
                return;
            }

            ReferenceTrack = referenceTrack;
            OnPropertyChanged(nameof(ChainageLine));

            // The local stations of the overlap are evaluated again on the reference track, so the
            // bounds carry that track's global and internal stations.
            _minInfo = referenceTrack.EvaluateAtLocalStation(minLocalInfo.LocalStation);
            _maxInfo = referenceTrack.EvaluateAtLocalStation(maxLocalInfo.LocalStation);

            // Order matters: setting the start may first push the end to start plus 1, and setting
            // the end then overwrites it and may move the start back. With an overlap at internal
            // 10 to 10.5, the end becomes 10.5 and the start moves to max(9.5,
            // InternalBeginStation). Each setter broadcasts an interval.
            StartStation = _minInfo.GlobalStation;
            EndStation = _maxInfo.GlobalStation;

            RaiseStationPropertiesChanged();
        }

        public Station StartStation
        {
            get => _startStation;
            set
            {
                // The field takes the typed value first; SetSelectionStart replaces it with the
                // evaluated GlobalStation through StartInfo, but keeps it when evaluation fails
                // and StartInfo becomes null.
                _startStation = value;

                SetSelectionStart(value);
            }
        }

        public Station EndStation
        {
            get => _endStation;
            set
            {
                _endStation = value;

                SetSelectionEnd(value);
            }
        }

        // Track is private to avoid direct changes of the internal start and end stations
        // Only changes via the public StartStation and EndStation properties are allowed
        public BSplineTrack ReferenceTrack { get; private set; }

        public ChainageLine ChainageLine => ReferenceTrack?.ChainageLine;

        // Handles change of Station in MeasurementViewModel, allowing full control per point
        // via mouse modifier key
        public bool Update(PickingResultViewModel pickingResult, MeasurementViewModel measurement)
        {
            var updated = false;

            // Equality test, so Shift combined with any other modifier does nothing. Buttons other
            // than left and right leave the result false.
            if (pickingResult.ModifierKeys == ModifierKeys.Shift)
            {
                // Define min and max station only with click of mouse buttons
                var station = measurement.GlobalStation;
                switch (pickingResult.MouseButton)
                {
                    case MouseButton.Left: // Mouse *left click*
                        StartStation = station;
                        updated = true;
                        break;
                    case MouseButton.Right: // Mouse *right click*
                        EndStation = station;
                        updated = true;
                        break;
                }
            }

            return updated;
        }

        private void TrackMessageBusOnIntervalSelectionChanged(object sender,
            TrackIntervalSelectionChangedEventArgs args)
        {
            // SetSelection broadcasts with this as sender, so skipping own events prevents a
            // feedback loop. Empty or zero-length selections are ignored.
            if (sender == this || !args.HasSelection || args.SelectionLength <= 0.0)
                return;

            var info1 = _minInfo;
            var info2 = _maxInfo;
            if (info1 is null || info2 is null)
                return;

            // Nothing to do if the current range is not affected by the selection change
            if (args.SelectionEnd.InternalStation <= info1.InternalStation ||
                info2.InternalStation <= args.SelectionStart.InternalStation)
                return;

            // Reduce the range to the intersection with the selection
            StartInfo = args.SelectionStart.InternalStation >= info1.InternalStation
                ? args.SelectionStart
                : info1;
            EndInfo = args.SelectionEnd.InternalStation <= info2.InternalStation
                ? args.SelectionEnd
                : info2;

            RaiseStationPropertiesChanged();
        }

        /// <summary>
        /// Resets the start to the lower bound of the overlap; CanExecute requires ReferenceTrack,
        /// which UpdateTracks only sets together with the bounds.
        /// </summary>
        public CommandBase StartStationFromTrackCommand => _startStationFromTrackCommand ??= new DelegateCommand(_ =>
        {
            StartStation = _minInfo.GlobalStation;
        }, CanExecute, nameof(StartStationFromTrackCommand));

        public CommandBase EndStationFromTrackCommand => _endStationFromTrackCommand ??= new DelegateCommand(_ =>
        {
            EndStation = _maxInfo.GlobalStation;
        }, CanExecute, nameof(EndStationFromTrackCommand));

        public TrainCollisionStationRange()
        {
            TrackMessageBus.IntervalSelectionChanged += TrackMessageBusOnIntervalSelectionChanged;
        }

        private void SetSelectionStart(Station start)
        {
            var track = ReferenceTrack;
            if (track is null || !track.TryEvaluateAtGlobalStation(start, out var startInfo))
            {
                StartInfo = null;
                RaiseStationPropertiesChanged();
                return;
            }

            var endInfo = EndInfo;
            // Example: start at internal 20 and end at 20.5 moves the end to min(21,
            // InternalEndStation). Near the track end the gap can end up below 1.
            if (endInfo is null || endInfo.InternalStation < startInfo.InternalStation + SelectionLengthMin)
            {
                var internalStation = Math.Min(startInfo.InternalStation + SelectionLengthMin, track.InternalEndStation);
                endInfo = track.EvaluateAtInternalStation(internalStation);
            }

            SetSelection(startInfo, endInfo);
        }

        private void SetSelectionEnd(Station end)
        {
            var track = ReferenceTrack;
            if (track is null || !track.TryEvaluateAtGlobalStation(end, out var endInfo))
            {
                EndInfo = null;
                RaiseStationPropertiesChanged();
                return;
            }

            var startInfo = StartInfo;
            // Mirror of the start case: end at 5 with start at 4.8 moves the start to max(4,
            // InternalBeginStation).
            if (startInfo is null || startInfo.InternalStation > endInfo.InternalStation - SelectionLengthMin)
            {
                var internalStation = Math.Max(endInfo.InternalStation - SelectionLengthMin, track.InternalBeginStation);
                startInfo = track.EvaluateAtInternalStation(internalStation);
            }

            SetSelection(startInfo, endInfo);
        }

        private void SetSelection(ITrackInfo startInfo, ITrackInfo endInfo)
        {
            StartInfo = startInfo;
            EndInfo = endInfo;
            RaiseStationPropertiesChanged();

            // Only this path announces the range to other listeners; the sender lets the handler
            // above skip the echo.
            TrackMessageBus.RaiseIntervalSelectionChanged(this, startInfo, endInfo);
        }

        private void RaiseStationPropertiesChanged()
        {
            // IsValid is computed from the infos, so it is notified along with them.
            OnPropertyChanged(nameof(StartInfo));
            OnPropertyChanged(nameof(EndInfo));
            OnPropertyChanged(nameof(StartStation));
            OnPropertyChanged(nameof(EndStation));
            OnPropertyChanged(nameof(IsValid));
            StationRangeChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> StationRangeChanged;

        #region validation

        /// <summary>
        /// Only says both ends were evaluated; order and position within the bounds are checked by
        /// the validator.
        /// </summary>
        public bool IsValid => StartInfo != null && EndInfo != null;

        public ITrackInfo StartInfo
        {
            get => _startInfo;
            private set
            {
                // Only the backing field is written, so the public setter is not re-entered. A
                // null value keeps the last station.
                _startInfo = value;
                if (value != null)
                {
                    _startStation = value.GlobalStation;
                }
            }
        }

        public ITrackInfo EndInfo
        {
            get => _endInfo;
            private set
            {
                _endInfo = value;
                if (value != null)
                {
                    _endStation = value.GlobalStation;
                }
            }
        }

        private bool CanExecute(object parameter)
        {
            // Both commands depend on AppArmor.Check(202u) passing and on a reference track being
            // set.
            return AppArmor.Check(202u) && ReferenceTrack is not null;
        }

        protected override IValidator<TrainCollisionStationRange> Validator()
        {
            var validator = new InlineValidator<TrainCollisionStationRange>();

            // Each end must lie on the track with both infos present, and its info must fall
            // inside the overlap bounds.
            validator.RuleFor(vm => vm.StartStation).Must(IsValidStation)
                .Must((vm, _) => IsValidRange(vm.StartInfo, vm._minInfo, vm._maxInfo));
            validator.RuleFor(vm => vm.EndStation).Must(IsValidStation)
                .Must((vm, _) => IsValidRange(vm.EndInfo, vm._minInfo, vm._maxInfo));

            return validator;
        }

        private static bool IsValidStation(TrainCollisionStationRange vm, Station s)
        {
            var track = vm.ReferenceTrack;
            return vm.IsValid && track is not null && track.Contains(s);
        }

        /// <summary>
        /// Bounds are inclusive. An overlap from 10 to 10.05 fails for any current position,
        /// because 0.05 is not above 0.1.
        /// </summary>
        private static bool IsValidRange(ITrackInfo current, ITrackInfo start, ITrackInfo end)
        {
            if (current is null || start is null || end is null)
                return false;

            var rangeLength = end.InternalStation - start.InternalStation;
            return current.InternalStation >= start.InternalStation &&
                   current.InternalStation <= end.InternalStation &&
                   rangeLength > RangeLengthMin;
        }

        #endregion

        private Station _startStation;
        private Station _endStation;
        private ITrackInfo _startInfo;
        private ITrackInfo _endInfo;
        /// <summary>
        /// Set only by UpdateTracks and null while the tracks have no usable overlap.
        /// </summary>
        private ITrackInfo _minInfo; // start station of current range
        private ITrackInfo _maxInfo; // end station of current range

        private CommandBase _startStationFromTrackCommand;
        private CommandBase _endStationFromTrackCommand;
    }
}
