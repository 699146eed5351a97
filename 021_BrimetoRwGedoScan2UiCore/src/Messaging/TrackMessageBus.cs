/*
 * Broadcasts track state changes as synchronous events: the primary track, the current position
 * along a track, the interval selection and the primary track's visibility. The arguments of the
 * latest change of each kind are also kept in a static property. A screen that opens later can
 * read those properties to catch up instead of waiting for the next event. Each raise method
 * stores the new arguments before invoking handlers, so a handler that reads the property sees the
 * value it is being notified about. The properties are null only until the first raise of their
 * kind.
 */
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Messaging;

/// <summary>
/// Offers lightweight message passing between non-coupled, decoupled components, where one component
/// (sender/broadcaster) does not need to know what other components (receivers/subscribers) are interested
/// in such event.
/// </summary>
public static class TrackMessageBus
{
    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger("TrackMessageBus");

    // Track Messages

    /// <summary>
    /// The arguments of the most recent primary track change.
    /// </summary>
    public static PrimaryTrackChangedEventArgs? PrimaryTrack { get; private set; }

    /// <summary>
    /// Fires when another track becomes the primary tracks.
    /// </summary>
    public static event EventHandler<PrimaryTrackChangedEventArgs>? PrimaryTrackChanged;

    /// <summary>
    /// Notify subscribers what track is now the primary track. 
    /// </summary>
    public static void RaisePrimaryTrackChanged(ILinkedTrack? linkedTrack)
    {
        // A null track is passed through. PrimaryTrack then holds args whose own PrimaryTrack is
        // null, rather than the property itself becoming null.
        PrimaryTrackChangedEventArgs args = new PrimaryTrackChangedEventArgs(linkedTrack);
        Logger.DebugFormat("PrimaryTrackChanged: {0}", args);
        PrimaryTrack = args;
        PrimaryTrackChanged?.Invoke(null, args);
    }

    /// <summary>
    /// The arguments of the most recent position change along a track.
    /// </summary>
    public static TrackPositionChangedEventArgs? CurrentPosition { get; private set; }

    /// <summary>
    /// Fires when the position changed along a track.
    /// </summary>
    public static event EventHandler<TrackPositionChangedEventArgs>? CurrentPositionChanged;

    public static void RaiseCurrentPositionChanged(object? sender, ITrackInfo trackInfo)
    {
        // Unlike the other raise methods, this one writes no log entry. It forwards the caller's
        // sender unchanged.
        TrackPositionChangedEventArgs args = new(trackInfo);
        CurrentPosition = args;
        CurrentPositionChanged?.Invoke(sender, args);
    }

    /// <summary>
    /// Holds the latest from/to pair exactly as given to RaiseIntervalSelectionChanged.
    /// </summary>
    public static TrackIntervalSelectionChangedEventArgs? IntervalSelection { get; private set; }

    /// <summary>
    /// Fires when the tool interval selection should be changed in view models that support
    /// interval selection.
    /// </summary>
    public static event EventHandler<TrackIntervalSelectionChangedEventArgs>? IntervalSelectionChanged;

    public static void RaiseIntervalSelectionChanged(object? sender, ITrackInfo from, ITrackInfo to)
    {
        TrackIntervalSelectionChangedEventArgs args = new(from, to);
        Logger.DebugFormat("IntervalSelectionChanged: {0}", args);
        IntervalSelection = args;
        IntervalSelectionChanged?.Invoke(sender, args);
    }

    /// <summary>
    /// The arguments of the most recent track visibility change. 
    /// </summary>
    public static TrackVisibilityChangedEventArgs? TrackVisibility { get; private set; }

    /// <summary>
    /// Fires when the primary track changes its <see cref="IAnalysis3DTrack.IsVisible"/> property
    /// </summary>
    public static event EventHandler<TrackVisibilityChangedEventArgs>? TrackVisibilityChanged;

    /// <summary>
    /// Notify that the primary track changed its <see cref="IAnalysis3DTrack.IsVisible"/> property.
    /// </summary>
    public static void RaiseTrackVisibilityChanged(ILinkedTrack linkedTrack)
    {
        // Unlike RaisePrimaryTrackChanged, this method takes a non-nullable track; whatever is
        // passed is stored and forwarded unchanged.
        TrackVisibilityChangedEventArgs args = new(linkedTrack);
        Logger.DebugFormat("PrimaryTrackVisibilityChanged: {0}", args);
        TrackVisibility = args;
        TrackVisibilityChanged?.Invoke(null, args);
    }
}
