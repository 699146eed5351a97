/*
 * Rounding of a vertical intersection point.
 */
namespace Brimeto.Rw.Core.Track.Metadata.ChainageData
{
    /// <summary>
    /// Rounding of a vertical intersection point
    /// </summary>
    public enum VerticalIntersectionRoundingType
    {
        Flat = 0,
        Crest,
        Sag,
    }
}
