/*
 * Docked tool that owns a TrackDetailsPlot and keeps it in step with the rest of the analysis.
 * Activation or a primary track change loads the track and redraws the plot on the thread pool.
 * Position and interval changes from other views are passed into the plot. Clicks in the plot are
 * turned into ITrackInfo values through the loaded track and raised on TrackMessageBus. The sender
 * checks stop the tool from handling its own messages. The tool is visible only when it is
 * enabled, has a track, and has metadata, collision data, train collision data or images to show.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.CollisionTesting;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OrthoPhoto;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrainCollisionTestTool;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;
using Brimeto.Rw.Wpf.SdeViewer;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetails;

public class TrackDetailsTool : AvalonToolBase, IAnalysisAvalonTool
{
    private const string AvalonContentId = "TrackDetailsTool";

    private bool _isEnabled;

    /// <summary>
    /// These subscriptions set up syncing in both directions: plot selections go out to the bus,
    /// and interval changes from the bus come back into the plot.
    /// </summary>
    public TrackDetailsTool() : base(AvalonContentId)
    {
        Plot = new TrackDetailsPlot();
        Plot.SelectedPositionChanged += PlotOnSelectedPositionChanged;
        Plot.SelectedIntervalChanged += PlotOnSelectedIntervalChanged;
        TrackMessageBus.IntervalSelectionChanged += TrackMessageBusOnIntervalSelectionChanged;
    }

    public TrackDetailsPlot Plot { get; }

    /// <summary>
    /// The setter recomputes IsVisible on every assignment, even when the value does not change.
    /// </summary>
    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            _isEnabled = value;
            UpdateVisibility();
        }
    }

    public BSplineTrack Track { get; private set; }

    /// <summary>
    /// Each visibility property maps to one flag in Plot.VisibleCategories. True ORs the flag in,
    /// and false clears it with AND NOT. For example, ImageIcons|CantMainPoints with
    /// AreImagesVisible set to false leaves only CantMainPoints.
    /// </summary>
    public bool AreImagesVisible
    {
        get => Plot.VisibleCategories.HasFlag(TrackDetailsCategory.ImageIcons);
        set
        {
            if (value)
            {
                Plot.VisibleCategories |= TrackDetailsCategory.ImageIcons;
            }
            else
            {
                Plot.VisibleCategories &= ~TrackDetailsCategory.ImageIcons;
            }
            // Raised after the flag changes, so bindings read the new state back through the
            // getter.
            OnPropertyChanged();
        }
    }

    public bool AreHorizontalElementsVisible
    {
        get => Plot.VisibleCategories.HasFlag(TrackDetailsCategory.HorizontalElements);
        set
        {
            if (value)
            {
                Plot.VisibleCategories |= TrackDetailsCategory.HorizontalElements;
            }
            else
            {
                Plot.VisibleCategories &= ~TrackDetailsCategory.HorizontalElements;
            }
            OnPropertyChanged();
        }
    }

    public bool AreHorizontalMainPointsVisible
    {
        get => Plot.VisibleCategories.HasFlag(TrackDetailsCategory.HorizontalMainPoints);
        set
        {
            if (value)
            {
                Plot.VisibleCategories |= TrackDetailsCategory.HorizontalMainPoints;
            }
            else
            {
                Plot.VisibleCategories &= ~TrackDetailsCategory.HorizontalMainPoints;
            }
            OnPropertyChanged();
        }
    }

    public bool AreCantMainPointsVisible
    {
        get => Plot.VisibleCategories.HasFlag(TrackDetailsCategory.CantMainPoints);
        set
        {
            if (value)
            {
                Plot.VisibleCategories |= TrackDetailsCategory.CantMainPoints;
            }
            else
            {
                Plot.VisibleCategories &= ~TrackDetailsCategory.CantMainPoints;
            }
            OnPropertyChanged();
        }
    }

    public bool AreVerticalMainPointsVisible
    {
        get => Plot.VisibleCategories.HasFlag(TrackDetailsCategory.VerticalMainPoints);
        set
        {
            if (value)
            {
                Plot.VisibleCategories |= TrackDetailsCategory.VerticalMainPoints;
            }
            else
            {
                Plot.VisibleCategories &= ~TrackDetailsCategory.VerticalMainPoints;
            }
            OnPropertyChanged();
        }
    }

    #region [IAnalysisAvalonTool Implementation]
    private IAnalysis3D _activeAnalysis;

    public IAnalysis3D ActiveAnalysis
    {
        get => _activeAnalysis;
        set
        {
            // Returning early on the same instance keeps the collection handler from being
            // subscribed twice.
            if (ReferenceEquals(_activeAnalysis, value))
            {
                return;
            }

            // The old analysis is detached first, so its node changes no longer refresh this
            // tool's images.
            if (_activeAnalysis is not null)
            {
                _activeAnalysis.NodesCollectionChanged -= OnAnalysisNodesCollectionChanged;
            }

            _activeAnalysis = value;
            // Runs for null as well; UpdateImages turns null into an empty array, which clears the
            // images.
            UpdateImages(value?.ImageCollections?.ToArray());

            if (value is not null)
            {
                value.NodesCollectionChanged += OnAnalysisNodesCollectionChanged;
            }
        }
    }

    /// <summary>
    /// The track is loaded before the position is applied, so the position is placed on the new
    /// track. A null sender gets past the self-echo check in OnPrimaryTrackPositionChangedAsync.
    /// </summary>
    public async ValueTask OnToolActivatedAsync(IAnalysis3D activeAnalysis, ITrackInfo trackInfo, CameraChangedEventArgs cameraOrientation)
    {
        await UpdateTrackAndPlotAsync(activeAnalysis.PrimaryTrack);
        await OnPrimaryTrackPositionChangedAsync(null, trackInfo);
    }

    public ValueTask OnToolDeactivatedAsync()
    {
        return ValueTask.CompletedTask;
    }

    public async ValueTask OnPrimaryTrackChangedAsync(ILinkedTrack primaryLink)
    {
        // Visibility is recomputed only after the track is loaded, because it depends on Track.
        await UpdateTrackAndPlotAsync(primaryLink);
        UpdateVisibility();
    }

    private async ValueTask UpdateTrackAndPlotAsync(ILinkedTrack primaryLink)
    {
        // A null link clears both the track and the plot.
        if (primaryLink is null)
        {
            Track = null;
            Plot.Clear(true);
            return;
        }
        // Waits up to 5 seconds for the track. Getting back the same instance skips the costly
        // redraw.
        var track = await primaryLink.GetTrackAsync(TimeSpan.FromSeconds(5));
        if (ReferenceEquals(track, Track))
        {
            return;
        }
        Track = track;
        // Track is assigned before this redraw finishes.
        await Task.Run(() => { Plot.UpdateTrack(track); });
    }

    public async ValueTask OnPrimaryTrackPositionChangedAsync(object sender, ITrackInfo trackInfo)
    {
        // Skips positions this tool raised itself, so a plot click does not come back into the
        // plot.
        if (ReferenceEquals(sender, this))
        {
            return;
        }
        if (trackInfo is not null)
        {
            await Task.Run(() => { Plot.UpdatePosition(trackInfo, true); });
        }
        else
        {
            await Task.Run(() => { Plot.ClearPosition(true); });
        }
    }
    #endregion

    private void PlotOnSelectedPositionChanged(object sender, EventArgs eventArgs)
    {
        var internalStation = Plot.SelectedInternalStation;
        // The track is copied to a local so the check and the evaluation use the same instance.
        var track = Track;

        Func<double, ITrackInfo> trackInfoFactory =
            (trackInfo) => 
            {
                return track.EvaluateAtInternalStation(trackInfo);
            };

        // An invalid or missing station raises null, which tells the other views the position is
        // cleared.
        ITrackInfo trackInfo = InternalStationIsValid(track, internalStation)
            ? trackInfoFactory(internalStation)
            : null;

        TrackMessageBus.RaiseCurrentPositionChanged(this, trackInfo);
    }

    private void PlotOnSelectedIntervalChanged(object sender, EventArgs e)
    {
        var intervalStart = Plot.SelectedIntervalStart;
        var intervalEnd = Plot.SelectedIntervalEnd;
        var track = Track;

        Func<double, ITrackInfo> trackInfoFactory =
            (trackInfo) =>
            {
                return track.EvaluateAtInternalStation(trackInfo);
            };

        // Both ends must be valid. Otherwise null, null is raised, which clears the selection
        // elsewhere.
        if (InternalStationIsValid(track, intervalStart) && InternalStationIsValid(track, intervalEnd))
        {
            var start = trackInfoFactory(intervalStart.Value);
            var end = trackInfoFactory(intervalEnd.Value);
            TrackMessageBus.RaiseIntervalSelectionChanged(this, start, end);
        }
        else
        {
            TrackMessageBus.RaiseIntervalSelectionChanged(this, null, null);
        }
    }

    private void TrackMessageBusOnIntervalSelectionChanged(object sender, TrackIntervalSelectionChangedEventArgs e)
    {
        if (ReferenceEquals(sender, this))
        {
            return;
        }

        // The bus sends track infos, but the plot works in internal stations, so only those values
        // are passed on.
        if (e.HasSelection)
        {
            Plot.UpdateInterval(e.SelectionStart.InternalStation, e.SelectionEnd.InternalStation);
        }
        else
        {
            Plot.ClearSelectedInterval();
        }
    }

    /// <summary>
    /// Any node change rebuilds all image data from the analysis's current collections.
    /// </summary>
    private void OnAnalysisNodesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        UpdateImages(ActiveAnalysis?.ImageCollections?.ToArray());
    }
    internal void OnSelectedImageChanged(object sender, SelectedImageChangedEventArgs e)
    {
        Plot.UpdateSelectedImage(e);
    }

    /// <summary>
    /// The plot's Has* flags can change with new data, so visibility is recomputed afterwards.
    /// </summary>
    internal void OnTrackCollisionsChanged(object sender, TrackCollisionsChangedEventArgs e)
    {
        Plot.UpdateCollisionData(e);
        UpdateVisibility();
    }

    internal void OnTrainCollisionsChanged(object sender, TrainCollisionsChangedEventArgs e)
    {
        Plot.UpdateTrainCollisionData(e);
        UpdateVisibility();
    }

    /// <summary>
    /// AreImagesVisible becomes true only if at least one collection has images. Two collections
    /// with 0 and 3 images give true. Because this setter runs, every image refresh resets the
    /// image category toggle.
    /// </summary>
    private void UpdateImages(IImageCollection[] collections)
    {
        Plot.UpdateImageData(collections ?? Array.Empty<IImageCollection>());
        AreImagesVisible = collections?.Any(a => a.ImagesCount > 0) ?? false;
    }

    /// <summary>
    /// A station is valid only when it has a value, a track exists, it is not NaN, and it lies
    /// within the track's internal begin and end stations, both ends included. With begin 0 and end
    /// 1200, 1200 is valid and 1200.1 is not.
    /// </summary>
    private static bool InternalStationIsValid(BSplineTrack track, double? internalStation)
    {
        if (!internalStation.HasValue || track is null)
        {
            return false;
        }

        double station = internalStation.Value;

        // Deal with the case that generally gets emitted in WPF when
        // there is a switch between categorial and fractional axes
        if (Double.IsNaN(station))
        {
            return false;
        }

        return track.InternalBeginStation <= station &&
               station <= track.InternalEndStation;
    }

    /// <summary>
    /// Hidden while the tool is disabled or has no track. Otherwise any one of metadata, collision
    /// data, train collision data or images is enough to show it.
    /// </summary>
    private void UpdateVisibility()
    {
        if (!IsEnabled || Track is null)
        {
            IsVisible = false;
            return;
        }
        IsVisible = Track.Metadata.HasMetadata ||
                    Plot.HasGraphCollisionData ||
                    Plot.HasGraphTrainCollisionData ||
                    Plot.HasImages;
    }
}
