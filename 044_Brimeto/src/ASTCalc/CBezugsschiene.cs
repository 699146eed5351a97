/*
 * Stand-in for the reference-rail class of the absent survey engine (ASTCalc.CBezugsschiene); it
 * lives here rather than in stubs/SurvComCE because it returns this part's Direction. The height
 * reference rail is the one the calculator fixes (ElevRefRail); otherwise it is the lower rail
 * where the cant raises one rail above the other. Without a cant at the station it throws
 * InvalidOperationException.
 */
using System;
using SurvComCE;
using SurvComCE.Berechnung;
using SurvComCE.CCommon;

namespace ASTCalc
{
    public class CBezugsschiene
    {
        private readonly CGedoCalc _calc;

        public CBezugsschiene(CGedoCalc calc)
        {
            _calc = calc;
        }

        public Direction GetHoehenBezugsschienenstrang(double chainageOnAxis)
        {
            if (_calc.ElevRefRail == CTrasse.Direction.LEFT)
                return Direction.LEFT;
            if (_calc.ElevRefRail == CTrasse.Direction.RIGHT)
                return Direction.RIGHT;
            CTrasse line = _calc.UeBezugZuKmtr ? _calc.Kilometer : _calc.Achse;
            double station = _calc.UeBezugZuKmtr
                ? CTrasse.GeomStationToChanaigeStation(_calc.Achse, _calc.Kilometer, chainageOnAxis, new Coo3D(), (CTrasse.CALC_STATION_MODE)(_calc.IndBerKmtr ? 1 : 0))
                : chainageOnAxis;
            double right = 0, left = 0, ramp = 0, common = 0;
            CTrasse.CALC_ISOLAGE isolage = CTrasse.CALC_ISOLAGE.UNBEFANNT;
            if (line == null || line.ErmittleUe(station, ref right, ref left, ref ramp, ref common, ref isolage) != RETURNCODE.OK)
                throw new InvalidOperationException("No cant at station " + chainageOnAxis);
            if (right > left)
                return Direction.LEFT;
            if (left > right)
                return Direction.RIGHT;
            throw new InvalidOperationException("No cant at station " + chainageOnAxis);
        }
    }
}
