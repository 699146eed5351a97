/*
 * Wraps the linked track whose visibility changed for a visibility-changed message; the track is
 * stored unchecked and stays fixed because its setter is private.
 */
using System;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;

/// <summary>
///     This EventArg provides information on a track visibility changes within <see cref="TrackVisibilityChangedMessage" />
/// </summary>
public sealed class TrackVisibilityChangedEventArgs : EventArgs
{
    public TrackVisibilityChangedEventArgs(ILinkedTrack track)
    {
        Track = track;
    }

    public ILinkedTrack Track { get; private set; }
}
