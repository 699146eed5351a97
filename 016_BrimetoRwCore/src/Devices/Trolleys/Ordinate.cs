/*
 * Vertical reference positions for a trolley; apart from Unknown, TrackTop is the only one
 * defined.
 */
namespace Brimeto.Rw.Core.Devices.Trolleys
{
    /// <summary>
    /// Vertical "tie point" for trolley position.
    /// </summary>
    public enum Ordinate
    {
        /// <summary>
        /// Unknown ordinate
        /// </summary>
        Unknown,
        TrackTop,
        AsAbs = TrackTop
    }
}
