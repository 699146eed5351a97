/*
 * Gathers the data the track navigator draws from an ImuService and a local B-spline track. The
 * constructor samples track points every 0.1 local station, collects the points of interest from
 * the measured track and builds start and stop markers from the spline's ends. It also takes the
 * point IDs and codes from the measured start and end points. Reference points are only loaded
 * when UpdateReferencePoints is called. Each one is projected onto the local track, and only those
 * within the lateral limit set in AppSettings are kept. Selection and zoom state are exposed as
 * notifying properties that the view watches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services.Imu;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.TrackNavigator;

public class TrackNavigatorViewModel : ViewModelBase
{
    private readonly ImuService _imuService;
    private readonly BSplineTrack _localImuTrack;
    private readonly PointCloud3DViewModel _viewModel;
    private ILocalTrackInfo? _trackPoint;
    private string _selectedReferencePoint;
    private ITrackInfo _currentPosition;
    private List<DisplayPoint> _referencePoints = [];
    private bool _canZoomIn = true;
    private bool _canZoomOut = true;

    public ITrackInfo CurrentPosition
    {
        get => _currentPosition;
        set
        {
            // Equal values raise no change, so the view only moves the camera on a real position
            // change.
            if (Equals(value, _currentPosition)) return;
            _currentPosition = value;
            OnPropertyChanged();
        }
    }

    public List<ITrackInfo> TrackPoints { get; }
    public List<DisplayPoint> PointsOfInterest { get; } = [];

    public List<DisplayPoint> ReferencePoints
    {
        get => _referencePoints;
        // Always raises PropertyChanged, even for the same list, which makes the view rebuild the
        // canvas.
        set
        {
            _referencePoints = value;
            OnPropertyChanged();
        }
    }

    public ILocalTrackInfo? SelectedTrackPoint
    {
        get => _trackPoint;
        set
        {
            _trackPoint = value;
            OnPropertyChanged();
        }
    }

    public string SelectedReferencePoint
    {
        get => _selectedReferencePoint;
        set
        {
            _selectedReferencePoint = value;
            OnPropertyChanged();
        }
    }
    
    public PointMarker StartPoint { get; }
    public PointMarker StopPoint { get; }

    /// <summary>
    /// Read by the view when it computes the canvas width on rebuild.
    /// </summary>
    public double ZoomFactor { get; set; } = ZoomTrackNavigatorCommand.DefaultZoomFactor;

    internal TrackNavigatorViewModel(BSplineTrack localImuTrack, ImuService imuService, PointCloud3DViewModel viewModel)
    {
        _imuService = imuService ?? throw new ArgumentNullException(nameof(imuService));
        _localImuTrack = localImuTrack ?? throw new ArgumentNullException(nameof(localImuTrack));
        // Unlike the other two arguments, this one is not null-checked; it is used only by
        // ResetCamera.
        _viewModel = viewModel;
        // Starts the camera at the track's beginning, parametric 0.
        CurrentPosition = localImuTrack.EvaluateAtParametric(0);
        TrackPoints = [];

        LoadTrackPoints(localImuTrack);
        LoadPointsOfInterest();

        var startPoint = imuService.Track.MeasuredStartPoint;
        var stopPoint = imuService.Track.MeasuredEndPoint;

        var trackStart = localImuTrack.EvaluateAtParametric(0);
        var trackStop = localImuTrack.EvaluateAtParametric(1);
        
        // Positions come from the spline's ends at parametric 0 and 1, while IDs and codes come
        // from the measured start and end points.
        StartPoint = new PointMarker(MeasurementPointType.StartPoint, trackStart.GlobalStation, trackStart.InternalStation, startPoint.PointNo, startPoint.Code);
        StopPoint = new PointMarker(MeasurementPointType.EndPoint, trackStop.GlobalStation, trackStop.InternalStation, stopPoint.PointNo, stopPoint.Code);
    }

    public void UpdateReferencePoints()
    {
        LoadReferencePoints();
    }
    
    public void ResetCamera()
    {
        _viewModel.ResetCamera();
    }

    private void LoadTrackPoints(BSplineTrack track)
    {
        if (track is null)
        {
            throw new InvalidDataException("No track data available");
        }

        // Steps of 0.1 local station from the begin station up to, but not including, the end
        // station. The end point at parametric 1 is then appended so the last sample always lies
        // on the track's end.
        for (var i = track.LocalBeginStation; i < track.LocalEndStation; i+=0.1)
        {
            var trackPoint = track.EvaluateAtLocalStation(i);
            TrackPoints.Add(trackPoint);
        }
        
        TrackPoints.Add(track.EvaluateAtParametric(1));
    }

    private void LoadPointsOfInterest()
    {
        var points = _imuService.PointsOfInterest.ToArray();

        foreach (var point in points)
        {
            ITrackInfo trackPoint;
            // Only slope, min and max slope, border point and cross-check types, on either side,
            // become points of interest; all other types are skipped.
            switch (point.Type)
            {
                case MeasurementPointType.SlopeLeft:
                case MeasurementPointType.SlopeRight:
                case MeasurementPointType.MinSlopeLeft:
                case MeasurementPointType.MinSlopeRight:
                case MeasurementPointType.MaxSlopeLeft:
                case MeasurementPointType.MaxSlopeRight:
                case MeasurementPointType.BorderPointLeft:
                case MeasurementPointType.BorderPointRight:
                case MeasurementPointType.CrossCheckLeft:
                case MeasurementPointType.CrossCheckRight:
                    // Positions are found on the measured track by odometer, and the points are
                    // drawn on the centre line with a lateral distance of 0.
                    trackPoint = _imuService.Track.EvaluateAtOdometer(point.Odometer);
                    PointsOfInterest.Add(new DisplayPoint(point.Type,  point.PointNo, point.Code, trackPoint.GlobalStation,
                        trackPoint.InternalStation, 0, false, false));
                    break;
                default:
                    continue;
            }
        }
    }

    private void LoadReferencePoints()
    {
        var referencePoints = new List<DisplayPoint>();

        // Publishing an empty list first makes the view clear its reference markers before the new
        // list is built.
        ReferencePoints = [];


        var inpoints = _imuService.InputReferencePointList.ReferencePoints;
        var reducedPoints = _imuService.GetRelativeCoordinates();
        var imuTrack = _localImuTrack;
        var imuMeasuredTrack = _imuService.Track;
        // True when the service holds fewer than two reference points; the value is passed to
        // every display point as it stands.
        var inputPointsExists = _imuService.ReferencePoints.Count < 2;
        var maxLateralDistance = AppSettings.Default.TrackNavigatorMaxLateralDistance;

        foreach (var (key, value) in inpoints)
        {
            // Stored relative coordinates are used when they exist and the point is not the
            // service's current point. Otherwise the input point is transformed to local
            // coordinates, and the point is skipped if that fails.
            var exists = reducedPoints.ContainsKey(key) && _imuService.CurrentPoint != key;
            Point3D point;
            if (exists)
            {
                point = reducedPoints[key].Coordinate;
            }
            else if (!_imuService.TryTransformToLocal(value, out point))
            {
                continue;
            }
            
            // Points that cannot be projected onto the local track are skipped.
            if (!imuTrack.TryProjectAndExtrapolate(true, point, true, 10, out var projectionResult)) continue;

            var offset = projectionResult.MeasureOffsetToCenter();

            // Points farther sideways from the track centre than the configured limit are left
            // out.
            if (Math.Abs(offset.Lateral) > maxLateralDistance) continue;

            var disPoint = new DisplayPoint(MeasurementPointType.LeveledControlPoint, key, "", projectionResult.GlobalStation,
                projectionResult.InternalStation, offset.Lateral, exists, inputPointsExists);
            referencePoints.Add(disPoint);
        }

        // Sorted by DisplayPoint's own ordering before being published in one assignment, which
        // triggers a single rebuild of the view.
        referencePoints.Sort();
        ReferencePoints = referencePoints;
    }

    #region Commands

    private ICommand? _zoomDefaultTrackNavigatorCommand;
    private ICommand? _zoomInTrackNavigatorCommand;
    private ICommand? _zoomOutTrackNavigatorCommand;

    public bool CanZoomIn
    {
        get => _canZoomIn;
        set
        {
            _canZoomIn = value;
            OnPropertyChanged();
        }
    }
    
    public bool CanZoomOut
    {
        get => _canZoomOut;
        set
        {
            _canZoomOut = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Each command is created lazily on first access. All three use the same command type on this
    /// view model; the view passes "+" or "-" for the zoom buttons and no parameter for reset.
    /// </summary>
    public ICommand ZoomDefaultTrackNavigatorCommand => _zoomDefaultTrackNavigatorCommand ??= new ZoomTrackNavigatorCommand(this);
    public ICommand ZoomInTrackNavigatorCommand => _zoomInTrackNavigatorCommand ??= new ZoomTrackNavigatorCommand(this);
    public ICommand ZoomOutTrackNavigatorCommand => _zoomOutTrackNavigatorCommand ??= new ZoomTrackNavigatorCommand(this);

    #endregion
}
