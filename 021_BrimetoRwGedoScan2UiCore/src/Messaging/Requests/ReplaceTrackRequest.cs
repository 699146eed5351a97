/*
 * Pairs the name of an existing track with the track that should replace it, for the handler
 * registered through Mediator.RegisterProjectExplorer. Both values are required: a null name or
 * track throws ArgumentNullException when the request is built, before it can reach
 * Mediator.ReplaceTrackAsync.
 */
using Brimeto.Rw.Core.Track;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Requests;

/// <summary>
/// Request the replacement of an existing track while avoiding file modification races when the file is already
/// accessed and opened and tracked by native C++ code in RwGedoScan2.dll. This request tells to clear the
/// track from the cache and replace the file with the provided <see cref="BSplineTrack"/> instance. 
/// </summary>
/// <remarks>This allows for track name/file name changes, regardless of how the file is instantiated, or if it is
/// closed, in i/o wait or otherwise currently inaccessible.</remarks>
public sealed class ReplaceTrackRequest
{
    public ReplaceTrackRequest(string trackName, BSplineTrack newTrack)
    {
        TrackName = trackName ?? throw new ArgumentNullException(nameof(trackName));
        NewTrack = newTrack ?? throw new ArgumentNullException(nameof(newTrack));
    }

    public string TrackName { get; }

    public BSplineTrack NewTrack { get; }
}
