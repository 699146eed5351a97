/*
 * Turns an alignment's curve and cant data into an ordered list of reference-rail changes, each
 * holding a station, a track-centre point and the height and position rails. Subclasses supply the
 * rule set through EnumerateRefRailInfos, building each entry with TryCreateLocal or
 * TryCreateInternal. EnumerateReferenceChanges then projects those entries onto a local B-spline
 * track and turns them into parametric locations that end at 1. The constructor fixes the project
 * start once, and the clamping helpers use it to move changes that begin before it. The X-ramp
 * helpers find where curvature changes sign, using a linear formula, cant elements, nearby curve
 * elements or a bisection on curvature.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using SurvComCE.Berechnung;
using System;
using System.Linq;

namespace Brimeto.Rw.JalneLin.Alignments.ReferenceRails
{
    /// <summary>
    /// Calculates the alignment reference rails for a given track type and alignment.
    /// The centerline alignment is used without limits. The track but be limited in post processing.
    /// </summary>
    /// <remarks>
    /// Ensure this is consistent with the ATI ramp builder.
    /// Ensure this is consistent with methods used by PositionControl to set up grades.
    /// </remarks>
    internal abstract class ReferenceRailCalculator
    {
        private readonly TrackType _trackType;
        private readonly Brimeto.Rw.JalneLin.Interfaces.IAlignment _alignment;

        /// <summary>
        /// Project bounds in internal chainage, and the start in local chainage. All are infinite
        /// when the alignment reports no project bounds, so that every finite station passes the
        /// "ls &gt;= LocalMin" checks and is never clamped.
        /// </summary>
        private readonly double _internalMin, _internalMax, _localMin;
        public abstract IEnumerable<AlignmentRefRailInfo> EnumerateRefRailInfos();

        /// <summary>
        /// DB2020 gets the calculator that needs a field side. Every other track type gets the
        /// older rule set, and fieldSide is then ignored.
        /// </summary>
        internal static ReferenceRailCalculator Create(TrackType trackType, Brimeto.Rw.JalneLin.Interfaces.IAlignment alignment, Brimeto.Rw.Core.Side fieldSide)
        {
            if (trackType == TrackType.DB2020)
            {
                return new ReferenceRailCalculatorDb2020(alignment, fieldSide);
            }
            return new ReferenceRailCalculatorDbOld(alignment);
        }

        protected ReferenceRailCalculator(TrackType trackType, Brimeto.Rw.JalneLin.Interfaces.IAlignment alignment)
        {
            if (alignment == null)
            {
                throw new ArgumentNullException();
            }
            _trackType = trackType;
            _alignment = alignment;

            // The call fills both bounds through the refs and reports whether they exist. Only
            // then is the local start derived from the internal start.
            if (alignment.GenerateProjectStartAndEnd(ref _internalMin, ref _internalMax))
            {
                _localMin = alignment.InternalToLocalChainage(_internalMin);
            }
            else
            {
                _internalMin = double.NegativeInfinity;
                _internalMax = double.PositiveInfinity;
                _localMin = double.NegativeInfinity;
            }
        }

        public TrackType TrackType { get { return _trackType; } }

        public Brimeto.Rw.JalneLin.Interfaces.IAlignment Alignment { get { return _alignment; } }

        public double LocalMin { get { return _localMin; } }

        /// <remarks>
        /// Copied from VOBuilder. Do not modify this method. Use the TI_20926 experiment if changes are needed for oldDB.
        /// </remarks>
        public IEnumerable<Brimeto.Rw.Core.Track.Geometry.LocalReferenceRailInfo> EnumerateReferenceChanges(Brimeto.Rw.Core.Track.Geometry.LocalBSplineTrack localTrack)
        {
            // This is an iterator, so the InvalidDataException checks below run on the first
            // MoveNext and not when the method is called. Entries are projected onto the local
            // track, and an entry is kept only if the projection is valid and lands within 1 unit
            // of the source point (squared distance < 1). Entries whose projection is valid but
            // farther away are dropped.
            Brimeto.Rw.Core.Track.Projections.LocalTrackProjection projection = new Brimeto.Rw.Core.Track.Projections.LocalTrackProjection(localTrack);
            bool seenValid = false;
            IList<Brimeto.Rw.Core.Track.Geometry.LocalReferenceRailInfo> results = new List<Brimeto.Rw.Core.Track.Geometry.LocalReferenceRailInfo>();
            foreach (AlignmentRefRailInfo seg in EnumerateRefRailInfos())
            {
                // An entry with no rail on either side, or with no defined centre, stops the whole
                // enumeration, not just that entry.
                if (seg.PositionReferenceRail == Brimeto.Rw.Core.Side.None || seg.HeightReferenceRail == Brimeto.Rw.Core.Side.None || seg.TrackCenter.IsUndefined)
                {
                    throw new InvalidDataException(seg.ToString());
                }
                var result = projection.Project(seg.TrackCenter, true);
                var parametric = result.ParametricSplineLocation;
                var isValid = result.IsValid();
                var isEqual = Brimeto.Rw.Core.VectorMath.Point3D.SquaredDistance(result.OriginalPoint, result.TrackCenter) < 1;
                if (isValid && isEqual)
                {
                    results.Add(new Brimeto.Rw.Core.Track.Geometry.LocalReferenceRailInfo(parametric, seg.HeightReferenceRail, seg.PositionReferenceRail));
                    seenValid = true;
                }
                else if (!isValid)
                {
                    // Entries that fall before the track start, and come before any valid entry,
                    // keep only one leading slot. Each later one overwrites results[0], so the
                    // last change before the start sets the rails at the start.
                    if (parametric <= 0 && !seenValid)
                    {
                        var refRailInfo = new Brimeto.Rw.Core.Track.Geometry.LocalReferenceRailInfo(parametric, seg.HeightReferenceRail, seg.PositionReferenceRail);
                        if (results.Count == 0)
                        {
                            results.Add(refRailInfo);
                        }
                        else
                        {
                            results[0] = refRailInfo;
                        }
                    }
                    else if (parametric >= 1 && seenValid)
                    {
                        results.Add(new Brimeto.Rw.Core.Track.Geometry.LocalReferenceRailInfo(parametric, seg.HeightReferenceRail, seg.PositionReferenceRail));
                        break;
                    }
                }
            }
            if (results.Count == 0)
            {
                throw new InvalidDataException(results.ToString());
            }
            // Keeps the list strictly increasing. An item at the same or a smaller location than
            // the pending one is dropped, so the earlier of two equal locations wins. For example,
            // -0.2, 0.3, 0.3, 0.7 yields -0.2, 0.3, 0.7 and then a closing 1.0 that copies the
            // rails of 0.7.
            var last = results[0];
            for (int i = 1; i < results.Count; ++i)
            {
                var item = results[i];
                if (item.ParametricLocation > last.ParametricLocation)
                {
                    yield return last;
                    last = item;
                }
                // An item at or past the end is yielded straight away, after the pending one if
                // that was smaller, and nothing after it is read.
                if (item.ParametricLocation >= 1)
                {
                    yield return item;
                    yield break;
                }
            }
            yield return last;
            // Adds a closing entry at 1.0 with the last rails, so the sequence always covers the
            // track up to its end.
            if (last.ParametricLocation < 1)
            {
                yield return new Brimeto.Rw.Core.Track.Geometry.LocalReferenceRailInfo(1.0, last.HeightReferenceRail, last.PositionReferenceRail);
            }
        }

        /// <summary>
        /// Returns false with a default result for a NaN station or for a missing rail. Any
        /// exception from the local-to-internal conversion, or from building the point, also
        /// becomes false, so that subclasses simply skip that station.
        /// </summary>
        protected bool TryCreateLocal(double localStation, Brimeto.Rw.Core.Side hRef, Brimeto.Rw.Core.Side pRef, out AlignmentRefRailInfo result)
        {
            if (double.IsNaN(localStation) || hRef == Brimeto.Rw.Core.Side.None || pRef == Brimeto.Rw.Core.Side.None)
            {
                result = new AlignmentRefRailInfo();
                return false;
            }
            try
            {
                double internalStation = Alignment.LocalToInternalChainage(localStation);
                return TryCreateInternal(internalStation, hRef, pRef, out result);
            }
            catch
            {
                result = new AlignmentRefRailInfo();
                return false;
            }
        }
        protected bool TryCreateInternal(double internalStation, Brimeto.Rw.Core.Side hRef, Brimeto.Rw.Core.Side pRef, out AlignmentRefRailInfo result)
        {
            // Same guards as TryCreateLocal, for a station already in internal chainage.
            if (double.IsNaN(internalStation) || hRef == Brimeto.Rw.Core.Side.None || pRef == Brimeto.Rw.Core.Side.None)
            {
                result = new AlignmentRefRailInfo();
                return false;
            }
            try
            {
                // Only RefLinePoint is used. It is taken at zero lateral and vertical offset, so
                // it lies on the reference line at that station.
                ASTCalc.AIPoint aIPoint = Alignment.Align2Cart(internalStation, 0.0, 0.0, 1.435, 1.5).RefLinePoint;
                Brimeto.Rw.Core.VectorMath.Point3D trackCenter = new Brimeto.Rw.Core.VectorMath.Point3D(aIPoint.East, aIPoint.North, aIPoint.Elevation);
                result = new AlignmentRefRailInfo(internalStation, trackCenter, hRef, pRef);
                // The result is filled even when false is returned for an undefined centre, so
                // callers must go by the return value.
                return !trackCenter.IsUndefined;
            }
            catch
            {
                result = new AlignmentRefRailInfo();
                return false;
            }
        }

        /// <summary>
        /// Combines the signs of both radii. A straight end (None) takes the other end's side, and
        /// equal sides pass through. For example, R1=+500 with R2=infinity gives Right, and R1=-300
        /// with R2=+300 throws. Opposite signs are exactly what IsXRamp(k) detects.
        /// </summary>
        protected static Brimeto.Rw.Core.Side GetCurveDirection(CTrasse.ELEMENT_KURVE k)
        {
            Brimeto.Rw.Core.Side s1 = GetCurveDirection(k.radius1);
            Brimeto.Rw.Core.Side s2 = GetCurveDirection(k.radius2);
            if (s1 == Brimeto.Rw.Core.Side.None)
            {
                return s2;
            }
            if (s2 == Brimeto.Rw.Core.Side.None)
            {
                return s1;
            }
            if (s1 == s2)
            {
                return s1;
            }
            // XRamp or LinearXRamp may not handle this exception
            string message = string.Format(CultureInfo.InvariantCulture, "R1={0} R2={1}", k.radius1, k.radius2);
            throw new NotSupportedException(message);
        }

        /// <summary>
        /// Sign convention: a positive radius is Right and a negative radius is Left. Zero, NaN and
        /// infinite radii all mean straight (None).
        /// </summary>
        protected static Brimeto.Rw.Core.Side GetCurveDirection(double radius)
        {
            if (double.IsNaN(radius) || double.IsInfinity(radius))
            {
                return Brimeto.Rw.Core.Side.None;
            }
            if (radius > 0)
            {
                return Brimeto.Rw.Core.Side.Right;
            }
            if (radius < 0)
            {
                return Brimeto.Rw.Core.Side.Left;
            }
            return Brimeto.Rw.Core.Side.None;
        }

        /// <summary>
        /// Treats k.station as local chainage. A start before LocalMin moves to LocalMin only if
        /// the element reaches past it. For example, with LocalMin=100, station 90 and length 20
        /// give 100, while station 50 and length 20 stay at 50.
        /// </summary>
        protected double ClampedLocalStation(CTrasse.ELEMENT_KURVE k)
        {
            double ls = k.station;
            if (ls >= LocalMin)
            {
                return ls;
            }
            if (ls + k.laenge > LocalMin)
            {
                return LocalMin;
            }
            return ls;
        }

        /// <summary>
        /// Works on a cant element list, using the next element's start as the current element's
        /// end. The last element has no end (NaN), so it is never clamped.
        /// </summary>
        protected bool TryGetClampedLocalStation(IList<CTrasse.ELEMENT_UEBER> ks, int i, out double localStation)
        {
            double currentKurveStation = ks[i].station;
            bool isLastItem = i + 1 >= ks.Count;
            double nextKurveStation = isLastItem ? double.NaN : ks[i + 1].station;

            // When cant stations are local, they are clamped against LocalMin in the same way as
            // ClampedLocalStation, and the result is always true.
            if (!Alignment.CantRef2Chainage)
            {
                if (currentKurveStation >= LocalMin)
                {
                    localStation = currentKurveStation;
                }
                else if (nextKurveStation > LocalMin)
                {
                    localStation = LocalMin;
                }
                else
                {
                    localStation = currentKurveStation;
                }
                return true;
            }

            try
            {
                // Otherwise the stations are internal and are compared with _internalMin. An
                // element that straddles the start is given the next element's start, converted to
                // local, rather than the start itself. The result is false on a NaN result or on
                // any conversion exception.
                if (currentKurveStation >= _internalMin || isLastItem)
                {
                    localStation = Alignment.InternalToLocalChainage(currentKurveStation);
                }
                else if (nextKurveStation > _internalMin)
                {
                    localStation = Alignment.InternalToLocalChainage(nextKurveStation);
                }
                else
                {
                    //no intersection, select first item
                    localStation = Alignment.InternalToLocalChainage(currentKurveStation);
                }
                return !double.IsNaN(localStation);
            }
            catch (Exception)
            {
                localStation = double.NaN; 
                return false;
            }
        }

        #region XRamps (new-style ramps added in 2024)
        /// <remarks>
        /// A single ramp type 2 is not supported by JalneLin.
        /// This only considers direction (sign), not radius (magnitude).
        /// </remarks>
        protected static bool IsXRamp(CTrasse.ELEMENT_KURVE k)
        {
            // True only for opposite, non-straight signs at the two ends. The size of the radii is
            // not checked.
            Brimeto.Rw.Core.Side c1 = GetCurveDirection(k.radius1);
            Brimeto.Rw.Core.Side c2 = GetCurveDirection(k.radius2);
            return c1 == Brimeto.Rw.Core.Side.Left && c2 == Brimeto.Rw.Core.Side.Right || c1 == Brimeto.Rw.Core.Side.Right && c2 == Brimeto.Rw.Core.Side.Left;
        }

        /// <remarks>
        /// A single ramp type 2 is not supported by JalneLin.
        /// Non-ramp order is: LeftFull, LeftRampDown, RightRampUp, RightFull
        /// This only considers direction (sign, not magnitude).
        /// </remarks>
        protected static bool IsXRamp(List<CTrasse.ELEMENT_UEBER> u, int i)
        {
            // The last element has no successor, so it is never a ramp start. Both cant values
            // must change between i and i+1, in opposite directions. For example, (60,0) to (0,60)
            // is an X-ramp, while (60,0) to (30,0) is not, because ueber2 does not change.
            if (i + 1 >= u.Count)
            {
                return false;
            }
            double u1a = u[i].ueber1, u1b = u[i].ueber2;
            double u2a = u[i + 1].ueber1, u2b = u[i + 1].ueber2;

            Brimeto.Rw.Core.Slope s1 = u1a < u2a ? Brimeto.Rw.Core.Slope.Rising : (u1a > u2a ? Brimeto.Rw.Core.Slope.Falling : Brimeto.Rw.Core.Slope.Flat);
            Brimeto.Rw.Core.Slope s2 = u1b < u2b ? Brimeto.Rw.Core.Slope.Rising : (u1b > u2b ? Brimeto.Rw.Core.Slope.Falling : Brimeto.Rw.Core.Slope.Flat);
            return s1 != Brimeto.Rw.Core.Slope.Flat && s2 != Brimeto.Rw.Core.Slope.Flat && s1 != s2;
        }

        /// <remarks>
        /// In a ATI3 generated ramp, the mid station of the three element between 
        /// XRampDown and XRampUp is defined by both non-zero values: ueber1 and ueber2
        /// usually slightly positive, i.e., 0.00031. 
        /// </remarks>
        protected static bool IsXRampMidPoint(CTrasse.ELEMENT_UEBER u)
        {
            // The comparison with 0.0 is exact, so any tiny non-zero value on both sides marks the
            // midpoint.
            bool v1 = !u.ueber1.Equals(0.0);
            bool v2 = !u.ueber2.Equals(0.0);
            return v1 && v2;
        }

        /// <param name="alignment">Must not be null.</param>
        /// <param name="k">New-style ramps where radius1!= 0; radius2 != 0</param>
        protected internal static double GetXRampLocalStation(CTrasse.ELEMENT_KURVE k, Brimeto.Rw.JalneLin.Interfaces.IAlignment alignment)
        {
            // The element type comes from k.art. A zero radius at either end throws
            // InvalidOperationException.
            var t = (Brimeto.Rw.Core.Track.Metadata.IntervalData.HorizontalTrackElementType)k.art;
            if (k.radius1.Equals(0) || k.radius2.Equals(0))
            {
                throw new InvalidOperationException();
            }
            else if (t == Core.Track.Metadata.IntervalData.HorizontalTrackElementType.LinearXRamp)
            {
                double len = k.laenge;
                //this formula requires a strictly linear curvature diagram
                double c1 = 1.0 / Math.Abs(k.radius1), c2 = 1.0 / Math.Abs(k.radius2);
                // Curvature runs linearly from one sign to the other, so it is zero at the
                // fraction c1/(c1+c2). For example, R1=-500, R2=1000 and length 60 give c1=0.002
                // and c2=0.001, a fraction of 2/3, and so station+40.
                double crossOver = c1 / (c1 + c2);
                return k.station + crossOver * len;
            }

            bool cantRef2Chainage = alignment.CantRef2Chainage;
            // The search window stays 1 unit inside each end of the element, so that cant elements
            // or curvature samples at the element borders are excluded.
            double inner0 = k.station + 1;
            double inner1 = k.station + k.laenge - 1;
            double estimatedCrossOver;
            if (!cantRef2Chainage)
            {
                // The horizontal and cant stations are compared directly here, and the first cant
                // element strictly inside the window is taken.
                CTrasse.ELEMENT_UEBER midElement = alignment.Axis.U.Find(delegate (CTrasse.ELEMENT_UEBER u) { return inner0 < u.station && u.station < inner1; });
                if (midElement != null)
                {
                    return midElement.station;
                }
            }
            else
            {
                var msg = string.Format("non-linear X-ramp element of type {0} at local {1:F3}m is not supported because cant refers to chainage", t, k.station);
                throw new NotSupportedException(msg);
            }

            //search using slow curvature hunt
            if (TryEstimateXRampCrossOverPoint(alignment.Axis, inner0, inner1, out estimatedCrossOver))
            {
                return estimatedCrossOver;
            }

            string message = string.Format("single X-ramp element of type {0} at local {1:F3}m is not supported", t, k.station);
            throw new NotSupportedException(message);
        }

        /// <remarks>
        /// <list>
        /// <listheader>The expected sequence of curvatures at a X-ramp (type 1)are</listheader>
        /// <item>(left full) &gt; 0 or &lt; 0</item>
        /// <item>(left down) NaN</item>
        /// <item>(right up) NaN</item>
        /// <item>(right full) &lt; 0 or &gt; 0</item>
        /// </list>
        /// </remarks>
        internal static bool TryEstimateXRampCrossOverPoint(CTrasse axis, double stationMin, double stationMax, out double crossOverStation)
        {
            // Bisection on the curvature class. Both ends must be KL or KR and must differ. Each
            // step moves the bound whose class the midpoint shares, until the range is at most the
            // tolerance or the midpoint reports KZ. Any other class aborts the search.
            // crossOverStation already holds the first midpoint, so it has a value even when false
            // is returned. A 40 m window needs about 19 halvings (40/2^19 ≈ 0.000076).
            const double tolerance = 0.0001;
            double range = stationMax - stationMin;
            crossOverStation = 0.5 * stationMin + 0.5 * stationMax;
            CTrasse.Kruemmung kMin = axis.bestimmeKruemmung(stationMin, tolerance);
            CTrasse.Kruemmung kMax = axis.bestimmeKruemmung(stationMax, tolerance);
            if (kMin != CTrasse.Kruemmung.KL && kMin != CTrasse.Kruemmung.KR)
            {
                return false;
            }
            if (kMax != CTrasse.Kruemmung.KL && kMax != CTrasse.Kruemmung.KR)
            {
                return false;
            }
            if (kMin == kMax)
            {
                return false;
            }
            while (range > tolerance)
            {
                CTrasse.Kruemmung kM = axis.bestimmeKruemmung(crossOverStation, tolerance);
                if (kM == CTrasse.Kruemmung.KZ)
                {
                    return true;
                }
                else if (kM == kMin)
                {
                    stationMin = crossOverStation;
                }
                else if (kM == kMax)
                {
                    stationMax = crossOverStation;
                }
                else
                {
                    return false;
                }
                range = stationMax - stationMin;
                crossOverStation = 0.5 * stationMin + 0.5 * stationMax;
            }
            return true;
        }
        /// <param name="align">Must not be null.</param>
        /// <param name="ks">Must not be null.</param>
        /// <param name="us">Must not be null.</param>
        /// <remarks>
        /// <para>It is important that this returns a value that leads to a positive rotation value at the given station.
        /// For this reason, we cannot simply return the middle of two adjacent UEBER stations.</para>
        /// <var>localXRampGuess</var> keeps the results of the original approximation.
        /// If no curve element is near this value, the other approximations are tried.
        /// </remarks>
        protected internal static double GetXRampLocalStation(List<CTrasse.ELEMENT_UEBER> us, int indexU, Brimeto.Rw.JalneLin.Interfaces.IAlignment align, List<CTrasse.ELEMENT_KURVE> ks)
        {
            // indexU+1 must exist. Callers get this from IsXRamp(us, indexU), which rejects the
            // last index.
            CTrasse.ELEMENT_UEBER u0 = us[indexU], u1 = us[indexU + 1];
            bool cantRef2Chainage = align.CantRef2Chainage;
            // An ATI3 midpoint element gives the answer directly, converted to local chainage when
            // cant stations are internal.
            if (IsXRampMidPoint(u0))
            {
                return cantRef2Chainage ? align.InternalToLocalChainage(u0.station) : u0.station;
            }
            else if (IsXRampMidPoint(u1))
            {
                return cantRef2Chainage ? align.InternalToLocalChainage(u1.station) : u1.station;
            }

            double localU0 = cantRef2Chainage ? align.InternalToLocalChainage(u0.station) : u0.station;
            double localU1 = cantRef2Chainage ? align.InternalToLocalChainage(u1.station) : u1.station;
            double u0abs = Math.Max(u0.ueber1, u0.ueber2), u1abs = Math.Max(u1.ueber1, u1.ueber2);
            // Weights each end's station by the other end's larger cant value. For example,
            // L0=200, L1=260, a0=100 and a1=50 give (200*50+260*100)/150 = 240.
            double localXRampGuess = (localU0 * u1abs + localU1 * u0abs) / (u0abs + u1abs);
            // First() throws InvalidOperationException if ks is empty. A curve element within 0.1
            // of the guess is taken in preference to the guess.
            var nearest = ks.OrderBy(o => Math.Abs(o.station - localXRampGuess)).First();
            if (Math.Abs(nearest.station - localXRampGuess) < 0.1)
            {
                return nearest.station;
            }
            //search using slow curvature hunt
            double miStation = localU0 + 1.0, maxStation = localU1 - 1.0;
            if (TryEstimateXRampCrossOverPoint(align.Axis, miStation, maxStation, out double xRampCrossStation))
            {
                return xRampCrossStation;
            }
            else
            {
                return localXRampGuess; //A difference of a mm is of no consequence in a ramp.
            }
        }
        #endregion XRamps (new-style ramps added in 2024)
    }
}
