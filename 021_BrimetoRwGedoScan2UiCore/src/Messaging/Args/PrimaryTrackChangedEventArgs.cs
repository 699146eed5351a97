/*
 * Carries the new primary track, which may be null. In that case ToString prints null, so the log
 * line in TrackMessageBus still reads clearly.
 */
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;

public sealed class PrimaryTrackChangedEventArgs : EventArgs
{
    public PrimaryTrackChangedEventArgs(ILinkedTrack? primaryTrack) => PrimaryTrack = primaryTrack;

    public ILinkedTrack? PrimaryTrack { get; }

    public override string ToString() => PrimaryTrack != null ? PrimaryTrack.ToString() : "null";
}
