/*
 * Loads the tool's primary track into the track detector when its source is Existing. Status
 * records whether there is no track, a usable one or an unusable one. For a usable track, one
 * detection result is computed per reference-spline data point on a pool thread. UI changes are
 * sent through the dispatcher captured on the calling thread. All results except the last go into
 * TrackData, and the last becomes the current detection result. The camera follows the track end
 * and then zooms to fit.
 */
using System.Windows.Threading;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.GedoScan2.Core.RailDetection;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Initialization;

public class PageContinueTrackViewModel :
    ViewModelBase,
    ITrackDetectionPage
{
    public enum ExtendExistingTrackState
    {
        NoTrack,
        ValidTrack,
        InvalidTrack
    }

    private readonly TrackDetectorTool trackDetectorTool;

    /// <summary>
    /// Status and Source are set during construction. With a valid track this already starts the
    /// background load.
    /// </summary>
    public PageContinueTrackViewModel(TrackDetectorTool trackDetectorTool)
    {
        this.trackDetectorTool = trackDetectorTool;
        NotifyPrimaryTrackHasChanged();
    }

    private BSplineTrack? PrimaryTrack => trackDetectorTool.PrimaryTrack;

    public CommandBase BackCommand => trackDetectorTool.ResetCommand;

    /// <summary>
    /// Gets the state of the existing primary track.
    /// </summary>
    public ExtendExistingTrackState Status
    {
        get;
        private set
        {
            field = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsValidTrack));
        }
    }

    public bool IsValidTrack => Status == ExtendExistingTrackState.ValidTrack;

    public BSplineTrackSource Source
    {
        get;
        private set
        {
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>Does not react to picking results.</summary>
    /// <param name="pickingResult">Not used.</param>
    public Task UpdateAsync(PickingResultViewModel? pickingResult) => Task.CompletedTask;

    /// <summary>Notifies that the primary track has changed, updating the track detector.</summary>
    public void NotifyPrimaryTrackHasChanged()
    {
        if (PrimaryTrack is not { } track)
        {
            Status = ExtendExistingTrackState.NoTrack;
            Source = (BSplineTrackSource)(-1);
            return;
        }

        Source = track.TrackSource;
        // Only tracks whose source is Existing are loaded. Any other source is marked invalid and
        // nothing is loaded.
        if (Source != BSplineTrackSource.Existing)
        {
            Status = ExtendExistingTrackState.InvalidTrack;
            return;
        }

        Status = ExtendExistingTrackState.ValidTrack;
        UpdateTrackDetector();
    }

    private void UpdateTrackDetector()
    {
        // The dispatcher must be captured here on the calling thread. CurrentDispatcher read on a
        // pool thread would return a different dispatcher.
        var dispatcher = Dispatcher.CurrentDispatcher;
        // we start as a task to create the existing items,
        // because this might take a long time and we don't want to block the UI.
        _ = Task.Run(() => UpdateTrackDetectorAsync(dispatcher));
    }

    private async Task UpdateTrackDetectorAsync(Dispatcher dispatcher)
    {
        var tool = trackDetectorTool;
        var track = tool.PrimaryTrack;
        var collection = tool.TrackData;
        await dispatcher.InvokeAsync(() => tool.Settings.IsExpanded = false);
        await dispatcher.InvokeAsync(() => tool.IsBusy = true);

        // The finally block sets IsBusy back to false even when loading throws.
        try
        {
            await dispatcher.InvokeAsync(() =>
            {
                collection.Clear();
                tool.PointCloud3DViewModel.EnableTrackCamera(track, track.LocalEndStation);
                tool.PointCloud3DViewModel.CameraProjectionMode = Rw.Wpf.SdeViewer.Camera.CameraProjectionMode.Birdseye;
            });

            // The items are created while the method waits for the OpenGL rendering threads.
            var itemCreationTask = Task.Run(CreateExistingItems);
            await tool.PointCloud3DViewModel.WaitForOpenGlRenderingThreadsAsync(250);
            // The delay starts here, so the final zoom comes at least one second after this point.
            var delayTask = Task.Delay(1000);
            var items = await itemCreationTask;

            // Each item is added in its own dispatcher call. The last one is skipped because it
            // becomes the current result below.
            for (var i = 0; i < items.Length - 1; i++)
            {
                var item = items[i];
                await dispatcher.InvokeAsync(() => collection.Add(item));
            }

            // With no spline data points, items[^1] throws, and the finally block still clears
            // IsBusy.
            await dispatcher.InvokeAsync(() =>
                tool.UpdateDetectionResult(items[^1], true));
            await delayTask;

            var action = new Action(() =>
                trackDetectorTool.PointCloud3DViewModel.CameraProjectionMode =
                    Rw.Wpf.SdeViewer.Camera.CameraProjectionMode.ZoomToFitNorth);
            // BeginInvoke queues the camera change, and awaiting the operation waits until it has
            // run.
            await dispatcher.BeginInvoke(action);
        }
        finally
        {
            await dispatcher.InvokeAsync(() => tool.IsBusy = false);
        }
    }

    private DetectionResult[] CreateExistingItems()
    {
        var localTrack = trackDetectorTool.PrimaryTrack.LocalTrack;
        var spline = localTrack.ReferenceSpline;
        var numDataPoints = spline.NumDataPoints;
        // create items in a non UI thread
        var items = new DetectionResult[numDataPoints];
        // Each data point is evaluated at its knot value, so the items follow the spline's own
        // points in order.
        for (var i = 0; i < numDataPoints; ++i)
        {
            var parametricLocation = spline.KnotValueForIndex(i);
            items[i] = CreateDetectionResult(localTrack, parametricLocation);
        }

        return items;
    }

    private static DetectionResult CreateDetectionResult(LocalBSplineTrack localTrack, double parametricLocation)
    {
        var data = CreateTrackData(localTrack, parametricLocation);
        // Every item loaded from an existing track gets 1.0 as its second value.
        return new(data, 1.0);
    }

    private static LocalTrackData CreateTrackData(LocalBSplineTrack localTrack, double parametricLocation)
    {
        var track = localTrack.EvaluateAtParametric(parametricLocation);
        // The orientation is built from the right, forward and upward axes at that point. Base
        // cant is taken from the whole track, not per point.
        return new(track.LocalStation,
            new(track.DirectionRight, track.DirectionForward, track.DirectionUpwards),
            track.TrackCenter,
            track.Gauge,
            localTrack.BaseCant);
    }
}
