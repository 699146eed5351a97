/*
 * How two overhead line pieces meet.
 */
namespace Brimeto.Rw.Core.Track.Lines
{
    /// <summary>
    /// How two overhead line pieces meet
    /// </summary>
    public enum OverheadLineConnectionStatus
    {
        NoConnection = 0,
        Gap,
        Overlap,
    }
}
