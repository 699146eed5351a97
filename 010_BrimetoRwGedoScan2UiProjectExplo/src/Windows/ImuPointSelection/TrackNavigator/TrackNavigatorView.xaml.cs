/*
 * Draws a horizontal track strip on a canvas whose pixel width is the station span times the view
 * model's ZoomFactor, plus 60. Station values map linearly to x positions through
 * TransformToScreenPoint and back through TransformToInternalStation. Every rebuild runs through
 * ResetView, which clears the canvas and redraws reference-point groups, points of interest, the
 * start and stop markers and the red camera line. Clicks, drags, table rows and combo-box choices
 * all move the camera line. Apart from combo-box choices, these route through SetCameraPosition,
 * which clamps the position, picks the nearest sampled track point into the view model and keeps
 * the line scrolled into view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.LocalPoint;
using Brimeto.Rw.Wpf.SdeViewer;
using Size = System.Windows.Size;
using TextBox = System.Windows.Controls.TextBox;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.TrackNavigator;

/// <summary>
/// Interaction logic for TrackNavigatorView.xaml
/// </summary>
public partial class TrackNavigatorView
{
    private TrackNavigatorViewModel _viewModel;
    /// <summary>
    /// Set by any mouse-down on the panel; mouse-move and mouse-up only act on the camera while it
    /// is true.
    /// </summary>
    private bool _moveCamera;
    /// <summary>
    /// Set by a drag, so that the mouse-up ending it does not move the camera again.
    /// </summary>
    private bool _mouseMoving;
    /// <summary>
    /// Canvas width in pixels at the current zoom; TransformToScreenPoint maps the stop point's
    /// station to exactly this value.
    /// </summary>
    private int _controlWidth;
    /// <summary>
    /// Reference markers currently on the canvas, kept so they can be removed and unsubscribed as a
    /// group.
    /// </summary>
    private readonly List<ReferencePointMarker> _referencePointMarker;
    private double _totalInternalStation;

    public TrackNavigatorView()
    {
        InitializeComponent();
        _referencePointMarker = [];
        DataContextChanged += TrackNavigatorView_DataContextChanged;

        // A negative z-index keeps the camera line behind the point and reference markers.
        Panel.SetZIndex(cameraLine, -1);
    }

    private void TrackNavigatorView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // The span is taken once per data context, so it assumes the start and stop points never
        // change afterwards.
        if (e.OldValue is TrackNavigatorViewModel oldViewModel)
        {
            oldViewModel.PropertyChanged -= ViewModelOnPropertyChanged;
        }

        pnlCanvas.MouseDown -= OnMouseDown;
        pnlCanvas.MouseMove -= OnMouseMove;
        pnlCanvas.MouseWheel -= PnlCanvasOnMouseWheel;
        pnlCanvas.MouseUp -= OnMouseUp;

        _viewModel = (TrackNavigatorViewModel)DataContext;
        if (_viewModel is null) return;
        _totalInternalStation = Math.Abs(_viewModel.StopPoint.InternalStation - _viewModel.StartPoint.InternalStation);

        ResetView();

        _viewModel.PropertyChanged += ViewModelOnPropertyChanged;

        pnlCanvas.MouseDown += OnMouseDown;
        pnlCanvas.MouseMove += OnMouseMove;
        pnlCanvas.MouseWheel += PnlCanvasOnMouseWheel;
        pnlCanvas.MouseUp += OnMouseUp;
    }

    private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e is null) return;

        // A new reference list rebuilds the whole canvas, because grouping depends on every
        // point's position.
        if (e.PropertyName == nameof(_viewModel.ReferencePoints))
        {
            if (_viewModel?.ReferencePoints is not null)
            {
                ResetView();
            }
        }

        if (e.PropertyName == nameof(_viewModel.CurrentPosition))
        {
            if (_viewModel?.CurrentPosition is not null)
            {
                var position = TransformToScreenPoint(_viewModel.CurrentPosition.InternalStation);
                // The flag is false because this position comes from the view model, so no track
                // point is reselected here.
                SetCameraPosition(position, false);
            }
        }
    }

    private void AddStartStopPoints()
    {
        var startPoint = new PointMarker(_viewModel.StartPoint.Type, _viewModel.StartPoint.Chainage,
            _viewModel.StartPoint.InternalStation, _viewModel.StartPoint.Id, "");
        // The marker is shifted 8 px left and its top set to 72, so that it sits centred on the
        // track line drawn at y = 80.
        Canvas.SetLeft(startPoint, TransformToScreenPoint(_viewModel.StartPoint.InternalStation) - 8);
        Canvas.SetTop(startPoint, 72);
        canvas.Children.Add(startPoint);

        var stopPoint = new PointMarker(_viewModel.StopPoint.Type, _viewModel.StopPoint.Chainage,
            _viewModel.StopPoint.InternalStation, _viewModel.StopPoint.Id, "");
        Canvas.SetLeft(stopPoint, TransformToScreenPoint(_viewModel.StopPoint.InternalStation) - 8);
        Canvas.SetTop(stopPoint, 72);
        canvas.Children.Add(stopPoint);
    }

    private void AddReferencePoints()
    {
        // Sets the track line and canvas width to the stop point's screen x, which equals
        // _controlWidth.
        trackLine.X2 = TransformToScreenPoint(_viewModel.StopPoint.InternalStation);
        canvas.Width = TransformToScreenPoint(_viewModel.StopPoint.InternalStation);

        CleanUpReferenceMarker();

        if (_viewModel.ReferencePoints.Count <= 0) return;

        var minSpaceInPixel = GetEstimatedComboboxSize();
        // Walks the points in list order and opens a new group whenever a point lies more than one
        // combo-box width right of the current group's left edge. Closer points join that group.
        // The first point always joins the first group, since its distance to itself is 0. Markers
        // are shifted 31 px left of their station.
        var groupPosition = TransformToScreenPoint(_viewModel.ReferencePoints[0].InternalStation) - 31;
        var lastGroup = new List<DisplayPoint>();

        foreach (var referencePoint in _viewModel.ReferencePoints)
        {
            var position = TransformToScreenPoint(referencePoint.InternalStation) - 31;
            if (position - groupPosition > minSpaceInPixel)
            {
                // Sorting by distance to the track centre puts the nearest point first in the
                // marker's list.
                lastGroup = [.. lastGroup.OrderBy((DisplayPoint r) => r.DistanceToTrackCenter)];
                
                var refMarker = new ReferencePointMarker(lastGroup);
                refMarker.SelectedReferencePointChanged += OnSelectedReferencePointChanged;

                Canvas.SetLeft(refMarker, groupPosition);
                Canvas.SetTop(refMarker, 45);
                Panel.SetZIndex(refMarker, 10);
                canvas.Children.Add(refMarker);
                _referencePointMarker.Add(refMarker);
                
                lastGroup = [];
                groupPosition = position;
            }

            lastGroup.Add(referencePoint);
        }

        lastGroup = [.. lastGroup.OrderBy((DisplayPoint r) => r.DistanceToTrackCenter)];

        var lastRefMarker = new ReferencePointMarker(lastGroup);
        lastRefMarker.SelectedReferencePointChanged += OnSelectedReferencePointChanged;

        // The last group is placed at its first point after sorting, the one nearest the track
        // centre, rather than at groupPosition.
        Canvas.SetLeft(lastRefMarker, TransformToScreenPoint(lastGroup[0].InternalStation) - 31);
        Canvas.SetTop(lastRefMarker, 45);
        Panel.SetZIndex(lastRefMarker, 10);
        canvas.Children.Add(lastRefMarker);
        _referencePointMarker.Add(lastRefMarker);
    }

    private void CleanUpReferenceMarker()
    {
        foreach (var marker in _referencePointMarker)
        {
            canvas.Children.Remove(marker);
        }
        
        _referencePointMarker.Clear();
    }

    private void AddPointsOfInterest()
    {
        foreach (var point in _viewModel.PointsOfInterest)
        {
            var pointMarker = new PointMarker(point.Type, point.Chainage, point.InternalStation, point.PointID, point.Code);
            Canvas.SetLeft(pointMarker, TransformToScreenPoint(point.InternalStation) - 10);
            Canvas.SetTop(pointMarker, 72);
            canvas.Children.Add(pointMarker);
        }

    }

    private double TransformToScreenPoint(double internalStation)
    {
        // Linear map from station to pixels: with a start at 100, a stop at 300 and _controlWidth
        // 460, station 200 gives 100 / 200 * 460 = 230.
        return (internalStation - _viewModel.StartPoint.InternalStation) / 
               (_viewModel.StopPoint.InternalStation - _viewModel.StartPoint.InternalStation) * _controlWidth;
    }

    private double TransformToInternalStation(double screenPoint)
    {
        // Inverse of TransformToScreenPoint: with the same numbers, pixel 230 maps back to station
        // 200.
        return screenPoint / _controlWidth * (_viewModel.StopPoint.InternalStation - _viewModel.StartPoint.InternalStation) +
               _viewModel.StartPoint.InternalStation;
    }

    private void SetCameraPosition(double position, bool selectTrackPoint = true)
    {
        var startPoint = _viewModel.TrackPoints.First();
        var endPoint = _viewModel.TrackPoints.Last();
        
        var startPosition = TransformToScreenPoint(startPoint.InternalStation);
        var endPosition = TransformToScreenPoint(endPoint.InternalStation);
        
        // Positions left of the first or right of the last sampled track point are clamped there,
        // and that end point is selected even when selectTrackPoint is false.
        if (position < startPosition)
        {
            _viewModel.SelectedTrackPoint = startPoint;
            position = startPosition;
        }
        else if (position > endPosition)
        {
            _viewModel.SelectedTrackPoint = endPoint;
            position = endPosition;
        }
        else
        {
            var internalStation = TransformToInternalStation(position);
            // Track points are sampled every 0.1 station, so a match within 0.1 usually exists. If
            // none matches, the previous selection stays.
            var trackPoint = _viewModel.TrackPoints.FirstOrDefault(t => Math.Abs(t.InternalStation - internalStation) < 0.1);
            if (trackPoint is not null && selectTrackPoint)
            {
                _viewModel.SelectedTrackPoint = trackPoint;
            }
        }

        Canvas.SetLeft(cameraLine, position);

        // Once the line is past half the viewport width, the view scrolls so the line sits at the
        // viewport's centre.
        if (position > scrollViewer.ActualWidth / 2)
        {
            var offset = position - scrollViewer.ActualWidth / 2;
            scrollViewer.ScrollToHorizontalOffset(offset);
        }
        else
        {
            scrollViewer.ScrollToHorizontalOffset(0);
        }
    }

    private void ResetView()
    {
        // The span is truncated to whole stations before zooming; the extra 60 px leave room for
        // the markers at the right end.
        _controlWidth = (int)((int)_totalInternalStation * _viewModel.ZoomFactor) + 60;
        // Clear also removes the two named lines from the XAML, so they are added back before any
        // markers.
        canvas.Children.Clear();
        canvas.Children.Add(trackLine);
        canvas.Children.Add(cameraLine);
        AddReferencePoints();
        AddPointsOfInterest();
        AddStartStopPoints();

        // Re-placing the camera after a rebuild keeps it on the same station at the new zoom.
        var position = TransformToScreenPoint(_viewModel.CurrentPosition.InternalStation);
        SetCameraPosition(position, false);
    }

    private double GetEstimatedComboboxSize()
    {
        // Only called when ReferencePoints is non-empty, so a longest ID always exists. Its text
        // width is measured in a fresh ComboBox's default font, plus 60 px for the box's extra
        // width.
        var longPointID = _viewModel.ReferencePoints.OrderByDescending((DisplayPoint p) => p.PointID.Length).FirstOrDefault();
        var textBox = new ComboBox();

        var formattedText = new FormattedText(longPointID.PointID, CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight,
            new Typeface(textBox.FontFamily, textBox.FontStyle, textBox.FontWeight, textBox.FontStretch), textBox.FontSize, Brushes.Black,
            VisualTreeHelper.GetDpi(textBox).PixelsPerDip);
        return formattedText.Width + 60;
    }

    private void PnlCanvasOnMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Only Ctrl on its own triggers zoom; wheel-up runs ZoomOutTrackNavigatorCommand with "+"
        // and wheel-down runs ZoomInTrackNavigatorCommand with "-", each only when the command
        // allows it.
        if (Keyboard.Modifiers == ModifierKeys.Control)
        {
            switch (e.Delta)
            {
                case > 0 when _viewModel.ZoomOutTrackNavigatorCommand.CanExecute("+"):
                {
                    _viewModel.ZoomOutTrackNavigatorCommand.Execute("+");
                    break;
                }
                case < 0 when _viewModel.ZoomInTrackNavigatorCommand.CanExecute("-"):
                {
                    _viewModel.ZoomInTrackNavigatorCommand.Execute("-");
                    break;
                }
            }
        }
        else
        {
            // Without Ctrl the wheel scrolls sideways by the raw wheel delta.
            scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + e.Delta);
        }
    }

    private void OnMouseUp(object sender, MouseButtonEventArgs e)
    {
        if (!_moveCamera) return;

        // After a drag the release only clears the drag flag, because the camera already followed
        // the mouse.
        if (_mouseMoving)
        {
            _mouseMoving = false;
            _moveCamera = false;
            return;
        }

        // Positions are taken relative to the track line, whose x origin is the station-to-pixel
        // origin.
        var position = e.GetPosition(trackLine).X;

        SetCameraPosition(position);
        _moveCamera = false;
    }

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
        if (e.LeftButton != MouseButtonState.Pressed || !_moveCamera) return;

        _mouseMoving = true;
        var position = e.GetPosition(trackLine).X;

        SetCameraPosition(position);
    }
    
    private void OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        _moveCamera = true;
    }

    private void OnRowSelected(object sender, MouseButtonEventArgs e)
    {
        // Resets the 3D view's camera through the view model before jumping to the chosen row's
        // station.
        _viewModel.ResetCamera();
        var displayPoint = (DisplayPoint)((DataGridRow)sender).DataContext;
        var position = TransformToScreenPoint(displayPoint.InternalStation);

        SetCameraPosition(position);
        // Scrolls again so that the chosen point's screen x becomes the horizontal scroll offset.
        scrollViewer.ScrollToHorizontalOffset(position);
    }

    private void OnSelectedReferencePointChanged(object? sender, DisplayPoint e)
    {
        // Clears the pending click so the mouse-up ending the combo-box choice does not also move
        // the camera.
        _moveCamera = false;
        _viewModel.SelectedReferencePoint = e.PointID;

        // The sender's parent chain (combo box, canvas, marker) leads to the owning marker, which
        // is moved to the chosen point's station.
        if (((FrameworkElement)(sender as ComboBox)?.Parent as Canvas)?.Parent is ReferencePointMarker refMarker)
        {
            Canvas.SetLeft(refMarker, TransformToScreenPoint(e.InternalStation) - 31);
        }
        

        // Moves the line directly, skipping SetCameraPosition, so no track point is selected and
        // no scrolling happens.
        Canvas.SetLeft(cameraLine, TransformToScreenPoint(e.InternalStation));
    }
}
