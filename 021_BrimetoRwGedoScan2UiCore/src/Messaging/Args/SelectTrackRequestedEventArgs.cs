/*
 * Carries a track request to whichever listener answers it and brings the answer back in the same
 * object. The asker supplies a dialog title and a track filter. One listener calls SetResult with
 * the chosen track (or null) and the number of candidate tracks. The asker then reads IsHandled,
 * Result and TotalNumberOfTracks.
 */
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;

/// <summary>
/// Event arguments for use on a common event to gather a track (<see cref="ITrack"/>,
/// <see cref="ILinkedTrack"/>) for a tool parameter like in the 2d profiler.
/// Receivers of the event should examine the event object and call <see cref="SetResult"/>. 
/// </summary>
public sealed class SelectTrackRequestedEventArgs : EventArgs
{
    public SelectTrackRequestedEventArgs(string localizedTitle, Func<ITrack, bool> filter)
    {
        LocalizedTitle = localizedTitle;
        // A null filter is replaced by one that accepts every track, so listeners can call Filter
        // without checking for null.
        Filter = filter ?? (_ => true);
    }

    /// <summary>
    /// The title of the track selection dialog (if any listener is defined) that prompts the user
    /// to provide a track, e.g. for the 2D profiler 'Polyline' or 'Reference Line' parameter.
    /// </summary>
    public string LocalizedTitle { get; }

    /// <summary>
    /// Optional, client-defined filter which usually determines if a track (or linked track) is acceptable at all
    /// or should be ignored.
    /// </summary>
    public Func<ITrack, bool> Filter { get; }
    
    // Result

    /// <summary>
    /// True when any listener has called the method <see cref="SetResult"/> upon receiving the event.
    /// </summary>
    public bool IsHandled { get; private set; }

    /// <summary>
    /// The track that is selected
    /// </summary>
    /// <remarks>Don't reference this data outside the event handler to later use, the track may or may not
    /// be the same instance as a selected track in the data tree, but may provide some assistance while
    /// copying data (e.g. <see cref="IEquatable{T}.Equals(T)"/>)</remarks>
    public ITrack? Result { get; private set; }

    /// <summary>
    /// The number of tracks of the requested track type that are in the project, before applying any filter.
    /// </summary>
    public int TotalNumberOfTracks { get; private set; }
    
    // Methods

    /// <summary>
    /// Call this method upon responding to this event, passing a track of the requested track type, or null. 
    /// </summary>
    public void SetResult(ITrack? selectedTrack, int totalNumberOfTracks)
    {
        // Only the first answer counts: a second SetResult call throws InvalidOperationException,
        // so two listeners cannot both respond to one request.
        if (IsHandled)
            throw new InvalidOperationException();
        IsHandled = true;
        Result = selectedTrack;
        TotalNumberOfTracks = totalNumberOfTracks;
    }

    public override string ToString()
    {
        // The checks run in this order, so a count of 0 is reported as no tracks even when a track
        // was passed. A null result with tracks present reads as a cancellation; for example,
        // SetResult(null, 3) gives empty selection.
        if (!IsHandled)
            return "UNHANDLED REQUEST";
        if (TotalNumberOfTracks == 0)
            return "no tracks found (or filter excludes all)";
        if (Result == null)
            return "empty selection (cancellation)";
        return $"selection: '{Result.Name}'";
    }
}
