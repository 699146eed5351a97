/*
 * Shape of a vertical curve; the German and upper-case spellings are aliases.
 */
namespace Brimeto.Rw.Core.Track.Metadata.IntervalData
{
    /// <summary>
    /// Shape of a vertical curve; the German and upper-case spellings are aliases
    /// </summary>
    public enum VerticalCurveType
    {
        Circular = 0,
        Parabola,
        Continuous,
        Sectional,
        DinFuerStrassenbau,
        CIRCLE = Circular,
        Kreisbogen = Circular,
        PARABOLA = Parabola,
        Parabel = Parabola,
    }
}
