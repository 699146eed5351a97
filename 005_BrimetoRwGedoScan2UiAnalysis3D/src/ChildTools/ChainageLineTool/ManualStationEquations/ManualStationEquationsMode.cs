/*
 * Manages the list of station-equation entries for one track. It seeds the list from the track's
 * existing equations, builds a candidate entry when a scan point is clicked, refreshes every entry
 * after the list changes, validates direction and overlaps, draws all markers and produces a new
 * track from the list. Each entry computes its values from its neighbours in this list, so after
 * any insert or removal UpdateAfterCollectionChange must run to refresh every entry and the
 * unsaved-changes flag. The entries assume the list is sorted by local station. The begin entry
 * comes first, and existing equations follow in the order the chainage line enumerates them.
 */
using System.Collections.ObjectModel;
using FluentValidation;
using Microsoft.Extensions.Logging;
using SharpGL;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.Shared;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.ManualStationEquations;

internal sealed class ManualStationEquationsMode : ChainageLineToolModeBase<ManualStationEquationsMode>
{
    private StationEquationViewModel _editableItemToAdd;
    private StationEquationViewModel[] _selectedStationEquations;

    public ManualStationEquationsMode(ILogger logger)
        : base(logger)
    {
        StationEquations = [];
    }

    public override ChainageLineToolMode Mode => ChainageLineToolMode.ManualStationEquations;

    /// <summary>
    /// The pending candidate and all entries are discarded first, so a null track, or a track
    /// without station equations, leaves the list empty.
    /// </summary>
    protected override void OnTrackChanged(BSplineTrack track)
    {
        EditableItemToAdd = null;
        StationEquations.Clear();

        var line = track?.ChainageLine;
        if (line is null || !line.HasStationEquations)
        {
            return;
        }
        // add first normal station
        var internalBeginStation = track.InternalBeginStation;
        var trackInfo = track.EvaluateAtInternalStation(internalBeginStation);
        var vmBegin = new StationEquationViewModel(track, trackInfo);
        vmBegin.InitializeCustomStation([], CustomChainageDirection.UnknownLessThanTwoPoints);

        StationEquations.Add(vmBegin);

        foreach (var stationEquation in line.EnumerateStationEquations())
        {
            StationEquations.Add(new(track, stationEquation));
        }
    }

    public override void OnScanPointClick(MeasurementViewModel measurement)
    {
        base.OnScanPointClick(measurement);

        var track = Track;
        if (measurement == null || track is null)
        {
            EditableItemToAdd = null;
            return;
        }

        // The candidate is initialized against the current list, so its allowed range and starting
        // value come from its neighbours; it is not added to the list here.
        var vm = new StationEquationViewModel(track, measurement.TrackProjectionResult);
        var dir = GetChainageDirection(StationEquations);
        vm.InitializeCustomStation(StationEquations, dir);
        EditableItemToAdd = vm;
    }

    /// <summary>
    /// Setting this also notifies CustomStation, which proxies the candidate's value; setting null
    /// also clears Measurement.
    /// </summary>
    public StationEquationViewModel EditableItemToAdd
    {
        get => _editableItemToAdd;
        set
        {
            _editableItemToAdd = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(CustomStation));

            if (value is null)
            {
                Measurement = null;
            }
        }
    }

    /// <summary>
    /// Reads 0 and ignores writes while there is no candidate.
    /// </summary>
    public double CustomStation
    {
        get => _editableItemToAdd?.CustomStation ?? 0;
        set
        {
            var editableVm = _editableItemToAdd;
            if (editableVm is null)
                return;
            editableVm.CustomStation = value;
            OnPropertyChanged();
        }
    }

    public ObservableCollection<StationEquationViewModel> StationEquations { get; }

    public StationEquationViewModel[] SelectedStationEquations
    {
        get => _selectedStationEquations;
        set
        {
            _selectedStationEquations = value;
            OnPropertyChanged();
        }
    }

    public System.Windows.Input.ICommand AddCustomStationEquationCommand => _addCustomStationEquationCommand ?? (_addCustomStationEquationCommand = new AddCustomStationEquationCommand(this));
    private System.Windows.Input.ICommand _addCustomStationEquationCommand;

    public System.Windows.Input.ICommand DeleteCustomStationEquationsCommand => _deleteCustomStationEquationsCommand ?? (_deleteCustomStationEquationsCommand = new DeleteCustomStationEquationsCommand(this));
    private System.Windows.Input.ICommand _deleteCustomStationEquationsCommand;

    /// <summary>
    /// Every entry is refreshed with the same direction because each one reads its neighbours'
    /// custom stations. Changes count as savable only with at least two entries, a strictly
    /// ascending or descending order and no validation errors.
    /// </summary>
    internal void UpdateAfterCollectionChange()
    {
        var dir = GetChainageDirection(StationEquations);
        foreach (var eq in StationEquations)
        {
            eq.UpdateCalculatedGlobalStationAndOffset(StationEquations, dir);
        }

        OnPropertyChanged(nameof(StationEquations));

        bool isDirectionCorrect = dir is CustomChainageDirection.Ascending or CustomChainageDirection.Descending;
        HasUnsavedChanges = StationEquations.Count >= 2 && isDirectionCorrect && !HasErrors;
    }

    public override BSplineTrack CreateNewTrackWithUpdatedChainage()
    {
        var track = Track;

        // A single entry gives UnknownLessThanTwoPoints, which maps to ascending below, and
        // CreateChainageLine then throws because it needs at least two entries.
        var dir = GetChainageDirection(StationEquations);
        if (StationEquations.Count == 0 || dir is CustomChainageDirection.Invalid)
        {
            throw new InvalidOperationException($"{dir}");
        }

        bool ascending = dir switch
        {
            CustomChainageDirection.Ascending => true,
            CustomChainageDirection.Descending => false,
            _ => true
        };

        var chainageLine = StationEquationViewModel.CreateChainageLine(StationEquations, ascending);

        var newTrack = new BSplineTrack(track.LocalTrack, chainageLine, track.Metadata);

        return newTrack;
    }

    public override void Draw(OpenGL gl, Point3D cameraOffset)
    {
        base.Draw(gl, cameraOffset);
        try
        {
            foreach (var eq in StationEquations)
            {
                eq.Draw(gl, cameraOffset);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// The direction comes from comparing the first and last custom station, then every adjacent
    /// pair must move strictly the same way. Example: 100, 200, 150 is taken as ascending, but 200
    /// to 150 fails, giving Invalid; 300, 200, 100 gives Descending; equal first and last values
    /// count as descending, so 100, 100 is Invalid.
    /// </summary>
    private static CustomChainageDirection GetChainageDirection(ObservableCollection<StationEquationViewModel> stationEquations)
    {
        var count = stationEquations.Count;
        if (count < 2)
        {
            return CustomChainageDirection.UnknownLessThanTwoPoints;
        }

        var first = stationEquations[0];
        var last = stationEquations[stationEquations.Count - 1];
        var isAscending = first.CustomStation < last.CustomStation;

        // overall direction
        for (int i = 0; i < count - 1; i++)
        {
            var a = stationEquations[i].CustomStation;
            var b = stationEquations[i + 1].CustomStation;
            if (isAscending && a >= b || !isAscending && a <= b)
            {
                return CustomChainageDirection.Invalid;
            }
        }

        return isAscending ? CustomChainageDirection.Ascending : CustomChainageDirection.Descending;
    }

    /// <summary>
    /// The candidate's value must lie strictly between its bounds, which are infinite on a side
    /// with no neighbour or when the direction was unknown. The list rule accepts fewer than two
    /// entries, since that direction is not Invalid, and rejects the list if any entry is flagged
    /// as overlapping a neighbour.
    /// </summary>
    protected override IValidator<ManualStationEquationsMode> Validator()
    {
        var validator = new InlineValidator<ManualStationEquationsMode>();

        validator.RuleFor(vm => vm.CustomStation).GreaterThan(vm => vm.EditableItemToAdd.CustomStationMin).LessThan(vm => vm.EditableItemToAdd.CustomStationMax).When(vm => vm.EditableItemToAdd != null);
        validator
            .RuleFor(vm => vm.StationEquations)
            .Must(eqs => GetChainageDirection(eqs) != CustomChainageDirection.Invalid)
            .Must(eqs => eqs.All(a => !a.OverlapsWithAnotherEquation));
        return validator;
    }
}
