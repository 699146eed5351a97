/*
 * Holds a start and end station range on a spline track, keeping both the global Station and the
 * evaluated track info for each end. One shared instance, obtained through GetOrCreate, subscribes
 * to the track message bus: it takes over interval selections published by other senders and
 * publishes its own changes. Temporary instances built for a fixed range never subscribe. Setting
 * either end evaluates it on the track and pushes the other end so the two stay one internal unit
 * apart. It then raises property and range-changed notifications and publishes the new interval.
 * Validation passes when there is no track, or when both stations lie on the track and the end is
 * more than 0.1 internal units past the start.
 */
using System;
using FluentValidation;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Controls;

public class StationRangeSelectionViewModel : ValidatableViewModelBase<StationRangeSelectionViewModel>
{
    /// <summary>
    /// Shared instance, created on the first GetOrCreate call and never reset within this class.
    /// </summary>
    private static StationRangeSelectionViewModel _instance;
    private BSplineTrack _track;
    /// <summary>
    /// These fields keep the last station that was entered even when it cannot be evaluated,
    /// because the StartInfo and EndInfo setters only overwrite them with a non-null info;
    /// validation then reports the out-of-range value.
    /// </summary>
    private Station _startStation;
    private Station _endStation;
    private ITrackInfo _startInfo;
    private ITrackInfo _endInfo;
    private CommandBase _startStationFromTrackCommand;
    private CommandBase _endStationFromTrackCommand;

    /// <summary>
    /// Gets the single shared model, which follows interval selection changes published on the track message bus.
    /// </summary>
    public static StationRangeSelectionViewModel GetOrCreate()
    {
        return _instance ?? (_instance = new StationRangeSelectionViewModel());
    }

    /// <summary>
    /// Creates a new independent instance that is not synchronised with the central instance.
    /// </summary>
    public static StationRangeSelectionViewModel CreateTemporaryIndependentModel(BSplineTrack track, double internalStation0, double internalStation1)
    {
        return new StationRangeSelectionViewModel(track, internalStation0, internalStation1);
    }

    /// <summary>
    /// Only the shared instance subscribes to the bus, so it alone follows selections made
    /// elsewhere.
    /// </summary>
    private StationRangeSelectionViewModel()
    {
        TrackMessageBus.IntervalSelectionChanged += TrackMessageBusOnIntervalSelectionChanged;
    }

    /// <summary>
    /// Both internal stations are evaluated at once and the fields are set directly, so no
    /// notification or bus message is raised and the pair is neither reordered nor spaced.
    /// </summary>
    private StationRangeSelectionViewModel(BSplineTrack track, double internalStation0, double internalStation1)
    {
        _track = track ?? throw new ArgumentNullException(nameof(track));
        _startInfo = track.EvaluateAtInternalStation(internalStation0);
        _endInfo = track.EvaluateAtInternalStation(internalStation1);
        _startStation = _startInfo.GlobalStation;
        _endStation = _endInfo.GlobalStation;
    }

    public BSplineTrack Track
    {
        get => _track;
        set
        {
            // Reference comparison: assigning the same track does nothing, while any other track,
            // including null, resets the range and publishes it.
            if (ReferenceEquals(_track, value)) return;
            _track = value;
            OnPropertyChanged(nameof(Track));
            // ChainageLine is derived from the track, so it must be notified as well.
            OnPropertyChanged(nameof(ChainageLine));
            ResetSelection();
        }
    }

    public ChainageLine ChainageLine => _track?.ChainageLine;

    /// <summary>
    /// Gets or sets the start station of the currently selected range. Setting it moves the start of the range
    /// to the given value and, if needed, moves the end behind it.
    /// </summary>
    public Station StartStation
    {
        get => _startStation;
        set
        {
            // Stored before evaluation so the raw value survives if SetSelectionStart clears
            // StartInfo.
            _startStation = value;
            SetSelectionStart(value);
        }
    }

    /// <summary>
    /// Gets or sets the end station of the currently selected range. Setting it moves the end of the range
    /// to the given value and, if needed, moves the start before it.
    /// </summary>
    public Station EndStation
    {
        get => _endStation;
        set
        {
            _endStation = value;
            SetSelectionEnd(value);
        }
    }

    public ITrackInfo StartInfo
    {
        get => _startInfo;
        private set
        {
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

    /// <summary>
    /// Gets the internal station of the start of the selected range.
    /// </summary>
    public double InternalStartStation => StartInfo?.InternalStation ?? 0;

    /// <summary>
    /// Gets the internal station of the end of the selected range.
    /// </summary>
    public double InternalEndStation => EndInfo?.InternalStation ?? 0;

    /// <summary>
    /// Occurs whenever the selected station range changed.
    /// </summary>
    public event EventHandler<EventArgs> StationRangeChanged;

    /// <summary>
    /// Resets the station range so that it encompasses the entire selected track.
    /// </summary>
    public void ResetSelection()
    {
        // With no track both ends are cleared, and the cleared interval is still published on the
        // bus.
        var track = _track;
        if (track is null)
        {
            StartInfo = null;
            EndInfo = null;
            _startStation = default;
            _endStation = default;
        }
        else
        {
            // Otherwise the range spans the track from its internal begin to its internal end.
            StartInfo = track.EvaluateAtInternalStation(track.InternalBeginStation);
            EndInfo = track.EvaluateAtInternalStation(track.InternalEndStation);
        }

        RaiseStationPropertiesChanged();
        TrackMessageBus.RaiseIntervalSelectionChanged(this, StartInfo, EndInfo);
    }

    /// <summary>
    /// Processes the user's input of picking new start or end stations, using the given picking result
    /// and the measurement viewmodel.
    /// </summary>
    public bool Update(PickingResultViewModel pickingResult, MeasurementViewModel measurement)
    {
        bool updated = false;
        // Exact comparison: only Shift alone qualifies, so Shift with Ctrl or Alt is ignored, as
        // are buttons other than left and right.
        if (pickingResult.ModifierKeys == System.Windows.Input.ModifierKeys.Shift)
        {
            // Goes through the property setters so that spacing, notifications and publishing all
            // apply.
            Station station = measurement.GlobalStation;
            switch (pickingResult.MouseButton)
            {
                case System.Windows.Input.MouseButton.Left:
                    StartStation = station;
                    updated = true;
                    break;
                case System.Windows.Input.MouseButton.Right:
                    EndStation = station;
                    updated = true;
                    break;
            }
        }

        return updated;
    }

    /// <summary>
    /// Gets the command that sets the start station to the beginning of the track.
    /// </summary>
    public CommandBase StartStationFromTrackCommand
    {
        get
        {
            // Created once on first access; both commands share CanExecute.
            return _startStationFromTrackCommand ??= new DelegateCommand(_ =>
            {
                StartStation = Track.BeginStation;
            }, CanExecute, nameof(StartStationFromTrackCommand));
        }
    }

    /// <summary>
    /// Gets the command that sets the end station to the end of the track.
    /// </summary>
    public CommandBase EndStationFromTrackCommand
    {
        get
        {
            return _endStationFromTrackCommand ??= new DelegateCommand(_ =>
            {
                EndStation = Track.EndStation;
            }, CanExecute, nameof(EndStationFromTrackCommand));
        }
    }

    private void SetSelectionStart(Station start)
    {
        BSplineTrack track = Track;
        ITrackInfo startInfo;
        // Failing evaluation means the station lies off the track; only the start is cleared, and
        // the end and the bus are left unchanged.
        if (track is null || !track.TryEvaluateAtGlobalStation(start, out startInfo))
        {
            // Invalid or out of track range: clear and notify
            StartInfo = null;
            RaiseStationPropertiesChanged();
            return;
        }

        ITrackInfo endInfo = EndInfo;
        // Keeps a gap of one internal unit: start 100 with end 100.4 moves the end to 101; if the
        // track ends at 100.7 the end clamps there, leaving a smaller gap.
        if ((endInfo is null) || (endInfo.InternalStation < startInfo.InternalStation + 1))
        {
            var internalStation1 = Math.Min(startInfo.InternalStation + 1, track.InternalEndStation);
            endInfo = track.EvaluateAtInternalStation(internalStation1);
        }

        SetSelection(startInfo, endInfo);
    }

    private void SetSelectionEnd(Station end)
    {
        BSplineTrack track = Track;
        ITrackInfo endInfo;
        if (track is null || !track.TryEvaluateAtGlobalStation(end, out endInfo))
        {
            // Invalid or out of track range: clear and notify
            EndInfo = null;
            RaiseStationPropertiesChanged();
            return;
        }

        ITrackInfo startInfo = StartInfo;
        // Mirror of the start case: end 50 with start 49.6 moves the start to 49, clamped to
        // InternalBeginStation near the track begin.
        if ((startInfo is null) || (startInfo.InternalStation > endInfo.InternalStation - 1))
        {
            var internalStation0 = Math.Max(endInfo.InternalStation - 1, track.InternalBeginStation);
            startInfo = track.EvaluateAtInternalStation(internalStation0);
        }

        SetSelection(startInfo, endInfo);
    }

    private void SetSelection(ITrackInfo startInfo, ITrackInfo endInfo)
    {
        // Both infos are assigned before any notification, so listeners never see a half-updated
        // range.
        StartInfo = startInfo;
        EndInfo = endInfo;
        RaiseStationPropertiesChanged();
        TrackMessageBus.RaiseIntervalSelectionChanged(this, startInfo, endInfo);
    }

    private void TrackMessageBusOnIntervalSelectionChanged(object sender, TrackIntervalSelectionChangedEventArgs args)
    {
        // Ignore own updates
        if (ReferenceEquals(sender, this))
        {
            return;
        }

        // Empty or zero-length selections from others are ignored, so the current range remains.
        if (!args.HasSelection || args.SelectionLength <= 0)
        {
            return;
        }

        // Taken over as sent, without spacing and without publishing again.
        StartInfo = args.SelectionStart;
        EndInfo = args.SelectionEnd;
        RaiseStationPropertiesChanged();
    }

    private void RaiseStationPropertiesChanged()
    {
        // All six properties are raised together because each reads the infos or the station
        // fields; StationRangeChanged fires last.
        OnPropertyChanged(nameof(StartInfo));
        OnPropertyChanged(nameof(EndInfo));
        OnPropertyChanged(nameof(StartStation));
        OnPropertyChanged(nameof(EndStation));
        OnPropertyChanged(nameof(InternalStartStation));
        OnPropertyChanged(nameof(InternalEndStation));
        StationRangeChanged?.Invoke(this, EventArgs.Empty);
    }

    protected override IValidator<StationRangeSelectionViewModel> Validator()
    {
        var validator = new InlineValidator<StationRangeSelectionViewModel>();
        // Both stations share one rule that also checks the whole range, so a too-small gap marks
        // both fields.
        validator.RuleFor(vm => vm.StartStation).Must(IsValidStationRange);
        validator.RuleFor(vm => vm.EndStation).Must(IsValidStationRange);
        return validator;
    }

    private static bool IsValidStationRange(StationRangeSelectionViewModel vm, Station s)
    {
        BSplineTrack track = vm.Track;
        if (track is null)
        {
            // Without a track nothing can be checked, so any value passes.
            return true;
        }

        return track.Contains(s)
               && IsValidRange(vm.StartInfo, vm.EndInfo);
    }

    private static bool IsValidRange(ITrackInfo start, ITrackInfo end)
    {
        if ((start is null) || (end is null))
        {
            return true;
        }

        // Strictly greater than 0.1: start 10.0 with end 10.1 fails, and end 10.2 passes.
        return end.InternalStation - start.InternalStation > 0.1;
    }

    private bool CanExecute(object parameter)
    {
        // Enabled only when the license check passes and a track is set, since the command bodies
        // read from Track.
        return License.AppArmor.Check(202u) && Track is not null;
    }
}
