/*
 * Applies the DB2020 rule, in which the reference rails follow the curve direction of each
 * horizontal element in order. A curve sets the height rail to its own side and the position rail
 * to the other side, and a straight puts both rails on the configured field side. An entry is
 * emitted only when the rail pair changes. hPrev and pPrev are carried by ref through
 * TryCreate2020 across the whole walk. An element whose radii have opposite signs produces two
 * entries: one at its start for the first side, and one at the curvature crossover for the second
 * side.
 */
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using SurvComCE.Berechnung;

namespace Brimeto.Rw.JalneLin.Alignments.ReferenceRails
{
    internal sealed class ReferenceRailCalculatorDb2020 : ReferenceRailCalculator
    {
        private readonly Brimeto.Rw.Core.Side _fieldSide;

        internal ReferenceRailCalculatorDb2020(Brimeto.Rw.JalneLin.Interfaces.IAlignment alignment, Brimeto.Rw.Core.Side fieldSide)
            : base(TrackType.DB2020, alignment)
        {
            // Only Left or Right are accepted, because the field side becomes both rails on
            // straights.
            switch (fieldSide)
            {
                case Brimeto.Rw.Core.Side.Left:
                case Brimeto.Rw.Core.Side.Right:
                    _fieldSide = fieldSide;
                    break;
                default:
                    throw new System.ArgumentException("DB2020: invalid field side " + fieldSide);
            }
        }

        /// <remarks>
        /// Sinusoid, Hyperbolic and XRamp elements are ignored.
        /// If x-ramps are present, the ramp refs order is (left) > -Full, LeftDown, RightDown, Right- > Full; otherwise, the first is +
        /// </remarks>
        public override System.Collections.Generic.IEnumerable<AlignmentRefRailInfo> EnumerateRefRailInfos()
        {
            var ks = Alignment.Axis.K;

            Brimeto.Rw.Core.Side hPrev = Brimeto.Rw.Core.Side.None, pPrev = Brimeto.Rw.Core.Side.None;
            foreach (var k in ks)
            {
                var startType = (Brimeto.Rw.Core.Track.Metadata.IntervalData.HorizontalTrackElementType)k.art;
                // These element types emit nothing, so the rails of the previous element stay in
                // force across them.
                if (startType == HorizontalTrackElementType.Sinusoid ||
                    startType == HorizontalTrackElementType.Hyperbolic ||
                    startType == HorizontalTrackElementType.XRamp)
                {
                    continue;
                }
                else if (IsXRamp(k))
                {
                    //left-down > right-up or 
                    //right-down > left-up
                    Brimeto.Rw.Core.Side c1 = GetCurveDirection(k.radius1);
                    // The first half of the ramp takes the side of radius1 and starts at the
                    // clamped element start.
                    double l1 = ClampedLocalStation(k);
                    AlignmentRefRailInfo s1;
                    if (TryCreate2020(c1, l1, ref hPrev, ref pPrev, out s1))
                    {
                        yield return s1;
                    }

                    Brimeto.Rw.Core.Side c2 = GetCurveDirection(k.radius2);
                    // The crossover is computed outside any try block, so a NotSupportedException
                    // from GetXRampLocalStation stops the whole enumeration.
                    double l2 = GetXRampLocalStation(k, this.Alignment);
                    AlignmentRefRailInfo s2;
                    if (TryCreate2020(c2, l2, ref hPrev, ref pPrev, out s2))
                    {
                        yield return s2;
                    }
                }
                else
                {
                    // Opposite-sign radii were handled above, so this call does not throw for them
                    // here.
                    Brimeto.Rw.Core.Side curveDirection = GetCurveDirection(k);
                    double localStation = ClampedLocalStation(k);
                    AlignmentRefRailInfo s;
                    if (TryCreate2020(curveDirection, localStation, ref hPrev, ref pPrev, out s))
                    {
                        yield return s;
                    }
                }
            }
        }

        /// <summary>
        /// The previous pair is updated only when an entry is actually created, so a station that
        /// cannot be placed does not suppress the next entry with the same rails. For example,
        /// after a straight with field side Right (Right, Right), a right curve gives (h=Right,
        /// p=Left) and is emitted.
        /// </summary>
        private bool TryCreate2020(Brimeto.Rw.Core.Side curveDirection, double localStation, ref Brimeto.Rw.Core.Side hPrev, ref Brimeto.Rw.Core.Side pPrev, out AlignmentRefRailInfo result)
        {
            Brimeto.Rw.Core.Side pRef, hRef;
            this.CurveDirectionToReferences(curveDirection, out pRef, out hRef);
            //omit trivial segments
            if (hRef == hPrev && pRef == pPrev)
            {
                result = new AlignmentRefRailInfo();
                return false;
            }
            if (TryCreateLocal(localStation, hRef, pRef, out result))
            {
                pPrev = pRef;
                hPrev = hRef;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Often, the initial curve may be missing. In this case, the side is {hRef,pRef} = fieldSide.
        /// </summary>
        /// <remarks>
        /// <table> 
        /// <tr>
        /// <th>Track Type</th>
        /// <th>Input</th>
        /// <th>Output</th>
        /// <th>[Reverse] Input </th>
        /// </tr>
        /// <tr>
        /// <td>According to standard, left</td>
        /// <td>Side.Left</td>
        /// <td>p-ref=right, h-ref=left</td>
        /// <td>[Side.Right] p-ref=left, h-ref=right</td>
        /// </tr>
        /// <tr>
        /// <td>According to standard, right</td>
        /// <td>Side.Right</td>
        /// <td>p-ref=left, h-ref=right</td>
        /// <td>[Side.Left] p-ref=right, h-ref=left</td>
        /// </tr>
        /// </table>
        /// </remarks>
        private void CurveDirectionToReferences(Brimeto.Rw.Core.Side curveDirection, out Brimeto.Rw.Core.Side pRef, out Brimeto.Rw.Core.Side hRef)
        {
            // Any value other than Left or Right is treated as a straight and falls back to the
            // field side.
            if (curveDirection == Brimeto.Rw.Core.Side.Left)
            {
                hRef = Brimeto.Rw.Core.Side.Left;
                pRef = Brimeto.Rw.Core.Side.Right;
            }
            else if (curveDirection == Brimeto.Rw.Core.Side.Right)
            {
                hRef = Brimeto.Rw.Core.Side.Right;
                pRef = Brimeto.Rw.Core.Side.Left;
            }
            else
            {
                hRef = _fieldSide;
                pRef = _fieldSide;
            }
        }
    }
}
