/*
 * Carries a new track, a suggested name and the names the handler must not use, for
 * Mediator.SaveNewTrackAsync. The track is required. A null suggested name becomes empty, and a
 * null or omitted invalidNames list becomes an empty array.
 */
using Brimeto.Rw.Core.Track;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Requests;

/// <summary>
/// Request that adds a new track to the data tree and saves it. This new track is not modifiable since the user can only
/// interact with objects via the data tree which only deals with the <see cref="BSplineTrack"/>
/// object (not the actual file which may exist or may not).
/// </summary>
public sealed class SaveNewTrackRequest
{
    public SaveNewTrackRequest(BSplineTrack track, string suggestedName, params string[] invalidNames)
    {
        Track = track ?? throw new ArgumentNullException(nameof(track));
        SuggestedName = suggestedName ?? string.Empty;
        InvalidNames = invalidNames ?? Array.Empty<string>();
    }
    public BSplineTrack Track { get; }
    public string SuggestedName { get; }
    public string[] InvalidNames { get; }
}
