/*
 * Inclination of a rail.
 */
namespace Brimeto.Rw.Core.PatternMatching.Objects
{
    /// <summary>
    /// Inclination of a rail
    /// </summary>
    public enum RailInclinationRatio
    {
        None = 0,
        OneToTwenty,
        OneToFourty,
        // spellings of 005's track detector settings
        OneInTwenty = OneToTwenty,
        OneInForty = OneToFourty,
    }
}
