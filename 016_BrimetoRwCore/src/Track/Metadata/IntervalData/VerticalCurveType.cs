/*
 * Shape of a vertical curve, numbered as the alignment library's VerticalCurveType (circle 1,
 * parabola 2); the other spellings are aliases: Sectional (a circle per section) of Circular,
 * Continuous and DinFuerStrassenbau (the road-design parabola) of Parabola.
 */
namespace Brimeto.Rw.Core.Track.Metadata.IntervalData
{
    /// <summary>
    /// Shape of a vertical curve; the German, upper-case and section/continuous spellings are aliases
    /// </summary>
    public enum VerticalCurveType
    {
        Circular = 1,
        Parabola = 2,
        CIRCLE = Circular,
        Kreisbogen = Circular,
        Sectional = Circular,
        PARABOLA = Parabola,
        Parabel = Parabola,
        Continuous = Parabola,
        DinFuerStrassenbau = Parabola,
    }
}
