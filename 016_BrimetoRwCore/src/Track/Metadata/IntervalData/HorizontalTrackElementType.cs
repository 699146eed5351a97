/*
 * Kind of a horizontal track element.
 */
namespace Brimeto.Rw.Core.Track.Metadata.IntervalData
{
    /// <summary>
    /// Kind of a horizontal track element
    /// </summary>
    public enum HorizontalTrackElementType
    {
        None = 0,
        Straight,
        Line,
        CircularArc,
        Clothoid,
        Parabola_CubicSpiral,
        Sinusoid,
        Hyperbolic,
        XRamp,
        ViennaArc,
        ClothoidOfLine,
        CircularArcOfLine,
        AltesClothoidenSegment,
        Reverse,
        DirectionChange,
        StationSprung,
        StationEquation,
        StationEquationDirectionChange,
        LangsneigungsWechsel,
        Left,
        Right,
        Undefined,
        InverseKlothoide,
        HeringKlothoide,
        S_Klothoide,
        KosinusBogen,
        Cosinusbogen_like_DIN,
        Brosss,
        KubischeParabelNachDIN,
        KubischeParabelNachSchramm,
        BiquadratischeParabel,
        Polynomkurve,
        KlothoidischerUebergangsbogen,
        LinearXRamp,
        /// <summary>
        /// Each alias shares the number of the member it names, so Gerade equals Line (2), not
        /// Straight (1). Comparisons and switch cases cannot tell an alias from its target.
        /// </summary>
        Gerade = Line,
        Kreisbogen = CircularArc,
        Klothoide = Clothoid,
        KubischeParabel = Parabola_CubicSpiral,
        Sinoide = Sinusoid,
        WienerBogen = ViennaArc,
        Richtungspunkt = DirectionChange,
        Kilometersprung = StationSprung,
    }
}
