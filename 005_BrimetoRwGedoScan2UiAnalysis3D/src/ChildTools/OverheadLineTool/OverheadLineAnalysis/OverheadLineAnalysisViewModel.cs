/*
 * Drives the overhead line comparison panel: it holds the analysis node, the overhead line and the
 * chosen reference track, and keeps the track list in step with the node's linked tracks. Choosing
 * a track writes its name into the overhead line, hands the track to the point list, recomputes
 * the allowed chainage range on the interval view model and saves the point list. An AddInterval
 * request becomes comparison offsets from OverheadLine2TrackComparison that are appended to the
 * point list. A picked 3D point is projected onto the line and the track to form a custom point,
 * which the add command appends only if its number is unused.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using FluentValidation;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Lines;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineAnalysis;

public class OverheadLineAnalysisViewModel : ValidatableViewModelBase<OverheadLineAnalysisViewModel>
{
    private IOverheadLine _overheadLine;
    private OverheadLineTrackPoint _selectedPoint;
    private bool _isVisible;
    private ILinkedTrack _trackSelected;
    private IAnalysis3D _analysisNode;
    private CommandBase _addCustomPointCommand;
    private bool _isBusy;

    /// <summary>
    /// Starts with an empty handler, so Invoke never meets a null delegate.
    /// </summary>
    public event EventHandler TrackChanged = delegate { };
    
    public OverheadLineAnalysisViewModel(PointCloud3DViewModel pointCloud3DViewModel)
    {
        PointCloud3DViewModel = pointCloud3DViewModel ?? throw new ArgumentNullException(nameof(pointCloud3DViewModel));

        Interval = new OverheadLineIntervalViewModel();
        // The interval view model raises AddInterval from its command, and this view model then
        // builds the points.
        Interval.AddInterval += OnAddInterval;

        AvailableTracks = new ObservableCollection<ILinkedTrack>();

        PointList = new OverheadLinePointList(this);
        // Lets IsBusy mirror the point list's busy flag.
        PointList.PropertyChanged += OnPointListPropertyChanged;
        
        IsVisible = false;
    }

    public PointCloud3DViewModel PointCloud3DViewModel{ get; }

    public OpenGlSphere CustomPoint { get; set; }

    public OpenGlSphere PointChainageStart { get; set; }

    public OpenGlSphere PointChainageEnd { get; set; }

    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            if (_isBusy == value) return;

            _isBusy = value;
            OnPropertyChanged(nameof(IsBusy));
        }
    }

    public IAnalysis3D AnalysisNode
    {
        get => _analysisNode;
        set
        {
            // Nodes are compared by Header, not by reference, so a different node with the same
            // header is treated as unchanged and nothing below runs.
            if (_analysisNode?.Header == value?.Header) return;

            if (value != null)
            {
                if (_analysisNode != null)
                {
                    // Unsubscribing the old node first stops its collection events from still
                    // changing AvailableTracks.
                    _analysisNode.NodesCollectionChanged -= OnNodesCollectionChanged;
                }
                value.NodesCollectionChanged += OnNodesCollectionChanged;
            }


            _analysisNode = value;
            UpdateTracks();
            // Prefers the track named by the line's TrackHeader, then the first available track,
            // and gives null when the list is empty.
            TrackSelected = AvailableTracks.FirstOrDefault(t => t.Name == OverheadLine?.TrackHeader) ?? AvailableTracks.FirstOrDefault();

            OnPropertyChanged(nameof(AnalysisNode));
        }
    }

    public ObservableCollection<ILinkedTrack> AvailableTracks { get; }

    public ILinkedTrack TrackSelected
    {
        get => _trackSelected;
        set
        {
            if (_trackSelected == value) return;

            if (value != null && OverheadLine != null)
            {
                // Keeps the line's stored reference track in step with the selection, so
                // TrackHeader reports the new name.
                OverheadLine.OverheadLine.ReferenceTrackName = value.Name;
            }
            _trackSelected = value;
            PointList.Track = value?.Track;


            // The chainage range depends on the track, so it is recomputed before listeners hear
            // of the change.
            SetStartStopChainage();
            
            TrackChanged.Invoke(this, EventArgs.Empty);

            OnPropertyChanged(nameof(TrackSelected));

            if (value != null)
            {
                // Saves only when a track is set; the line header passed may be null if no line is
                // loaded.
                PointList?.Save(AnalysisNode, OverheadLine?.Header);
            }
        }
    }

    public IOverheadLine OverheadLine
    {
        get => _overheadLine;
        set
        {
            if (_overheadLine == value) return;

            _overheadLine = value;
            // Spheres drawn for the previous line are dropped whenever the line changes.
            PointChainageStart = null;
            PointChainageEnd = null;
            CustomPoint = null;
            // Uses the track selected before this change; if a matching track is selected below,
            // the TrackSelected setter recomputes the range again.
            SetStartStopChainage();

            OnPropertyChanged(nameof(OverheadLine));

            if (!AvailableTracks.Any())
            {
                // Fills the list only when it is empty, which does nothing while no analysis node
                // is set.
                UpdateTracks();
            }

            var trackToSelect = AvailableTracks.FirstOrDefault(t => t.Name == OverheadLine?.TrackHeader);
            if (trackToSelect != null)
            {
                // If no track matches the line's TrackHeader, the previous selection stays.
                TrackSelected = trackToSelect;
            }

            if (value != null)
            {
                PointList.SetTrackPoints();
            }
        }
    }

    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            if(_isVisible == value) return;
            _isVisible = value;
            OnPropertyChanged(nameof(IsVisible));
        }
    }

    public OverheadLineTrackPoint SelectedPoint
    {
        get => _selectedPoint;
        set
        {
            if (_selectedPoint == value) return;

            _selectedPoint = value;
            OnPropertyChanged(nameof(SelectedPoint));
            OnPropertyChanged(nameof(ShowPointSelected));
            // CustomPointNumber reads through SelectedPoint, so its bindings and the add command
            // must refresh too.
            OnPropertyChanged(nameof(CustomPointNumber));
        }
    }
    /// <summary>
    /// Edits the number of the pending custom point; it gives null and ignores writes while no
    /// point is selected, which makes the add command and the validator reject it.
    /// </summary>
    public string CustomPointNumber
    {
        get => SelectedPoint?.PointNumber ?? null;
        set
        {
            if (SelectedPoint == null || SelectedPoint.PointNumber == value) return;
            SelectedPoint.PointNumber = value;
            OnPropertyChanged(nameof(CustomPointNumber));
        }
    }
    
    public bool ShowPointSelected => SelectedPoint != null;
    
    public OverheadLineIntervalViewModel Interval { get; }
    
    public OverheadLinePointList PointList { get; }

    public void UpdateCustomPoint(PickingResultViewModel pickingResult)
    {
        // A failed projection gives null, which clears the selection and hides the custom point
        // panel through ShowPointSelected.
        SelectedPoint = GetProjectedCoordinate(pickingResult);
    }

    /// <summary>
    /// Projects the picked point onto the overhead line's spline, then that spline point onto the
    /// selected track. It returns null when the pick, the track or the projection is missing, when
    /// the line projection is invalid, or when the track projection fails.
    /// </summary>
    public OverheadLineTrackPoint GetProjectedCoordinate(PickingResultViewModel pickingResult)
    {
        var selectedTrack = TrackSelected?.Track;
        var overhead = OverheadLine?.OverheadLine;
        var projection = overhead?.Projection;

        if (pickingResult == null || selectedTrack == null || projection == null)
            return null;

        var p = projection.Project(pickingResult.Point);

        if (!p.IsValid() || !selectedTrack.TryProject(true, p.PointOnSpline, true, out var track))
            return null;

        // The offset is measured from the track centre at the projected track position.
        var selectedPointOffset = track.MeasureOffset(track.TrackCenter, true, true);
        var currentPointNumber = OverheadLine2TrackComparison.GetCurrentPointNumber(OverheadLinePointType.Custom, overhead);
        // Custom numbers carry a "C" prefix; if GetCurrentPointNumber returns 4, the point is
        // named "C4".
        var ptNo = $"C{currentPointNumber}";

        return new OverheadLineTrackPoint(
            selectedPointOffset,
            track,
            new OverheadLinePoint(ptNo, OverheadLinePointType.Custom, p.PointOnSpline)
        );
    }

    private void UpdateTracks()
    {
        // With no node, the list keeps its current content instead of being cleared.
        if (_analysisNode is null)
        {
            return;
        }
        AvailableTracks.Clear();
        foreach (var track in _analysisNode.LinkedTracks)
        {
            AvailableTracks.Add(track);
        }
    }
    
    private void OnPointListPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(PointList.IsBusy))
        {
            IsBusy = PointList.IsBusy;
        }
    }

    private void OnAddInterval(object sender, EventArgs e)
    {
        // Requires an overhead line and a track to be set. The range is passed as a two-element
        // array in start-then-stop order, spaced by PointsDistance.
        var analysis = new OverheadLine2TrackComparison(OverheadLine.OverheadLine, TrackSelected, Interval.PointsDistance, [Interval.StartChainage, Interval.StopChainage]);
        PointList.AddPoints(analysis.Offsets);
    }
    
    private void OnNodesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
            {
                // Only the first new or old item is taken, and actions other than Add and Remove,
                // such as Reset or Replace, leave AvailableTracks unchanged.
                if (e.NewItems is { Count: > 0 } && e.NewItems[0] is ILinkedTrack linkedTrack)
                {
                    AvailableTracks.Add(linkedTrack);
                }
                break;
            }
            case NotifyCollectionChangedAction.Remove:
            {
                if (e.OldItems is { Count: > 0 } && e.OldItems[0] is ILinkedTrack linkedTrack)
                {
                    AvailableTracks.Remove(linkedTrack);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Built once on first use and tied through ListenOn to CustomPointNumber, so editing the
    /// number re-runs the duplicate check.
    /// </summary>
    public CommandBase AddCustomPointCommand => _addCustomPointCommand ?? (_addCustomPointCommand =
        new DelegateCommand(AddCustomPointExecute, AddCustomPointCanExecute, nameof(AddCustomPointCommand))
            .ListenOn(this, vm => vm.CustomPointNumber));

    private bool AddCustomPointCanExecute(object obj)
    {
        return PointNumberIsValid(CustomPointNumber);
    }
    
    private void AddCustomPointExecute(object parameter)
    {
        PointList.AddPoints(new[]{SelectedPoint});
        // Clearing the selection after adding stops the same point from being added twice and
        // hides the custom point panel.
        SelectedPoint = null;
    }
    
    private void SetStartStopChainage()
    {
        if (OverheadLine is null || TrackSelected is null) return;
        // Parameters 0 and 1 give the two ends of the detected line.
        var startPoint = OverheadLine.OverheadLine.Line.EvaluateAtParametric(0);
        var stopPoint = OverheadLine.OverheadLine.Line.EvaluateAtParametric(1);

        var startChainage = GetChainageValue(startPoint, TrackSelected.Track.InternalBeginStation);
        // An end that cannot be projected falls back to the track's begin or end station.
        var stopChainage = GetChainageValue(stopPoint, TrackSelected.Track.InternalEndStation);
        
        // Min and Max keep the range ordered when the line runs against the track direction. For
        // example, ends at 1250.0 and 1180.0 give Min 1180.0 and Max 1250.0, and the interval view
        // model then moves Start to 1180.1 and Stop to 1249.9.
        Interval.MinChainage = Math.Min(startChainage, stopChainage);
        Interval.MaxChainage = Math.Max(startChainage, stopChainage);
    }
    
    private double GetChainageValue(Point3D point, double defaultValue)
    {
        if (!TrackSelected.Track.TryProject(true, point, true, out var trackInfo))
        {
            return defaultValue;
        }
        return trackInfo.InternalStation;
    }

    protected override IValidator<OverheadLineAnalysisViewModel> Validator()
    {
        var validator = new InlineValidator<OverheadLineAnalysisViewModel>();
        
        // Uses the same uniqueness check as the add command, so the binding shows an error exactly
        // when adding is blocked.
        validator.RuleFor(vm => vm.CustomPointNumber).Must(PointNumberIsValid);
        
        return validator;
    }

    private bool PointNumberIsValid(string ptNo)
    {
        // Builds a hash set of the numbers already in the list, so each check is a single lookup.
        var ptNoList = PointList?.TrackPoints?.Select(s => s.PointNumber).ToHashSet();
        // Null numbers and a missing list are rejected. With "C1" and "C2" already in the list,
        // "C2" fails and "C3" passes.
        return ptNo != null && ptNoList != null && !ptNoList.Contains(ptNo);
    }
}
