/*
 * Wraps the new current track position sent with a position-changed message; the value is stored
 * unchecked and never changes afterwards.
 */
using System;
using Brimeto.Rw.Core.Track;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;

/// <summary>
///     This EventArg provides information on a newly defined Position within <see cref="TrackPositionChangedMessage" />
/// </summary>
public sealed class TrackPositionChangedEventArgs : EventArgs
{
    public TrackPositionChangedEventArgs(ITrackInfo currentPosition)
    {
        CurrentPosition = currentPosition;
    }

    public ITrackInfo CurrentPosition { get; }
}
