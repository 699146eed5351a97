/*
 * Replacement for the alignment of the absent survey engine (SurvComCE.Berechnung.CTrasse), written
 * from what its callers in parts 044 and 020 use. It holds the horizontal elements (K), the
 * vertical intersection points (H), the cant points (U) and the gauge widening points (A) of one
 * alignment and computes on them for real:
 * - berechnePunkt: the plan point and bearing (radians, clockwise from north) at a station, by
 *   integrating the curvature of the element from its start point; a positive radius turns
 *   right. Straights have no curvature, arcs a constant one, and transitions run from the start
 *   to the end curvature along a linear (clothoid), cubic (Bloss), sine or two-parabola (Helmert)
 *   shape;
 * - the height from the vertical intersection points with parabolic roundings of the given
 *   radius, the rail raises (cant) between cant points along the ramp shape, and the curvature
 *   direction at a station;
 * - conversions between an axis station and a station on a second alignment (the chainage line)
 *   by perpendicular projection, within Bordervalue of the line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SurvComCE.CAlignmStruct;
using SurvComCE.CCommon;

namespace SurvComCE.Berechnung
{
    public class CTrasse
    {
        public enum Direction
        {
            LEFT,
            RIGHT,
            NULL,
            left = LEFT,
            right = RIGHT
        }

        public enum Kruemmung
        {
            KZ,
            KL,
            KR
        }

        /// <summary>
        /// The numbers of the main point names that part 044 also has in MainpointType are that
        /// enum's numbers (ConvertMainpointType casts by number); the others count on from 1000.
        /// </summary>
        public enum HAUPTPKTBEZ
        {
            BEZ_UNDEFINIERT = 0,
            HMP_NONE = 0,
            BEGINN_BOGEN = 1,
            ENDE_BOGEN = 2,
            BEGINN_KLOTHOIDE = 3,
            ENDE_KLOTHOIDE = 4,
            HMP_BEGIN_OF_CURVE = 14,
            HMP_END_OF_CURVE = 15,
            HMP_NEIGUNGSWEch = 16,
            RAMPE_START = 17,
            RAMPE_END = 18,
            HMP_GRADIENT_START = -3,
            HMP_GRADIENT_END = -4,
            HMP_OFFSET_TANGENT_START = -5,
            HMP_OFFSET_TANGENT_END = -6,
            zusatz = 1000,
            PKT_ALIGNEDDEVICE,
            ANFANG_GERADE,
            ENDE_GERADE,
            BEGINN_KREISBOGEN,
            ENDE_KREISBOGEN,
            BEGINN_KLOTHOIDE2,
            ENDE_KLOTHOIDE2,
            BEGINN_KUBGRAD1,
            ENDE_KUBGRAD1,
            BEGINN_KUBGRAD2,
            ENDE_KUBGRAD2,
            BEGINN_KUBGRAD3,
            ENDE_KUBGRAD3,
            BEGINN_KUBGRAD4,
            ENDE_KUBGRAD4,
            BEGINN_KUBGRAD5,
            ENDE_KUBGRAD5,
            HMP_HEIGHT_TANGENT_START,
            HMP_HEIGHT_TANGENT_END,
            RADDEC,
            RADDEC_VP,
            RADINC,
            RADINC_VP,
            TRANDECOUT,
            TRANDECOUT_VP,
            TRANINCIN,
            TRANINCIN_VP,
            ANFKURVE,
            ANFHOZKURVE,
            ANFOBERGANG,
            ENDERADIUS,
            ENDEKURVE,
            ENDEHOZKURVE,
            ENDEUBERGANG,
            ENDEKRP,
            KRP,
            BESCHLEUNIGUNG,
            BESCHLEUNIGUNG_VP,
            GLEISABRUCK,
            GLEISABRUCK_VP,
            GLEISAUFBRUCK,
            GLEISAUFBRUCK_VP,
            GLEISFESTLEGUNG,
            GLEISFESTLEGUNG_VP,
            BAHNUBERGANG,
            BAHNUBERGANG_VP,
            TRAVERSE,
            TRAVERSE_VP,
            GLEISKNICK,
            GLEISKNICK_VP,
            GLEISPUNKT,
            GLEISPUNKT_VP,
            GLEISPUNKTNICHT,
            GLEISPUNKTNICHT_VP,
            WEICHE,
            WEICHE_VP,
            ANFUBERGANGSTART,
            ENDEUBERGANGSTART,
            VZKDECKGLEISAXENP,
            VZKDECKLEGIT,
            VZKDECKSCHWERPUNKT,
            VZKDECKCANTINNER,
            VZKDECKCANTOUTER,
            VZKDECKCANTLEFT,
            VZKDECKCANTRIGHT,
            HPT_ANFANG_MODELLSTRECKE,
            HPT_ENDE_MODELLSTRECKE,
            HPT_TRASSIERUNGSELEMENT
        }

        /// <summary>
        /// How a chainage station is turned into an axis station; the first two are the values of
        /// CGedoCalc.IndBerKmtr (false, true). All project perpendicularly.
        /// </summary>
        public enum CALC_STATION_MODE
        {
            km_is_chanaige_no = 0,
            km_is_chanaige_cant = 1,
            NEAREST = 2
        }

        public enum CALC_ISOLAGE
        {
            UNBEFANNT,
            U_INVALID
        }

        public class ELEMENT_HPTPKT
        {
            public double station = double.NaN;
            public double stationgeom = double.NaN;
            public HAUPTPKTBEZ typ = HAUPTPKTBEZ.BEZ_UNDEFINIERT;
        }

        public class ELEMENT_KURVE
        {
            public double station;
            public double radius1;
            public double radius2;
            public double laenge;
            public int art;
        }

        public class ELEMENT_HOEHE
        {
            public double station;
            public double hoehe;
            public double radius;
        }

        public class ELEMENT_UEBER
        {
            public double station;
            public double ueber1;
            public double ueber2;
            public int art;
        }

        public class ELEMENT_AW
        {
            public double station;
            public double Awlinks;
            public double Awrechts;
        }

        public class CTrasse_Exception : Exception
        {
            public CTrasse_Exception(string message, Exception inner) : base(message, inner)
            {
            }
        }

        private readonly List<HorAlignment> _elements = new List<HorAlignment>();

        public List<ELEMENT_KURVE> K = new List<ELEMENT_KURVE>();
        public List<ELEMENT_HOEHE> H = new List<ELEMENT_HOEHE>();
        public List<ELEMENT_UEBER> U = new List<ELEMENT_UEBER>();
        public List<ELEMENT_AW> A = new List<ELEMENT_AW>();

        /// <summary>
        /// Largest distance from the line at which a point still projects onto it.
        /// </summary>
        public double Bordervalue = 100;

        /// <summary>
        /// Cant base (distance of the rail contact points) in metres.
        /// </summary>
        public double BasisUE = 1.5;

        /// <summary>
        /// Reads the horizontal elements of a .tdt file.
        /// </summary>
        public CTrasse(string tdtFile)
        {
            List<HorAlignment> elements;
            try
            {
                elements = AlignmentdataHandling.ReadTdt(tdtFile);
            }
            catch (Exception e) when (e is IOException || e is FormatException || e is OverflowException || e is UnauthorizedAccessException)
            {
                throw new CTrasse_Exception("Cannot read alignment file " + tdtFile, e);
            }
            foreach (var e in elements)
            {
                if (e.Element == AlignmentElement.EQULITYLONG || e.Element == AlignmentElement.EQULITYSHORT
                    || e.Element == AlignmentElement.TEXT || e.Element == AlignmentElement.SENDE)
                    continue;
                _elements.Add(e);
                K.Add(new ELEMENT_KURVE { station = e.Station, radius1 = e.StartRadius, radius2 = e.Endradius, laenge = e.Length, art = ElementKind(e.Element) });
            }
            // The list closes with the end point of the alignment (no element, no length): the
            // last line of the file where it has no length, else one added at the end of the last
            // element, so that the last element has a successor and K spans the whole line.
            if (K.Count > 0)
            {
                var last = K[K.Count - 1];
                if (last.laenge == 0 && K.Count > 1)
                    last.art = ElementKind(AlignmentElement.SENDE);
                else
                    K.Add(new ELEMENT_KURVE { station = last.station + last.laenge, radius1 = last.radius2, radius2 = last.radius2, laenge = 0, art = ElementKind(AlignmentElement.SENDE) });
            }
        }

        /// <summary>
        /// The element kind that K reports in art: the callers read it as the horizontal element
        /// type of the track metadata (2 straight line, 3 circular arc, 4 clothoid, 5 cubic
        /// parabola, 6 sinusoid, 21 undefined: no element, such as the end point).
        /// </summary>
        private static int ElementKind(AlignmentElement element)
        {
            switch (element)
            {
                case AlignmentElement.LINE:
                case AlignmentElement.STRAIGHT:
                    return 2;
                case AlignmentElement.CIRCLE:
                case AlignmentElement.Curve:
                    return 3;
                case AlignmentElement.CLOTHOIDS:
                case AlignmentElement.CLOTHOIDS2:
                case AlignmentElement.TRANSITION:
                case AlignmentElement.EulerianClothoid:
                    return 4;
                case AlignmentElement.KUBGRAD1:
                case AlignmentElement.KUBGRAD2:
                case AlignmentElement.KUBGRAD3:
                case AlignmentElement.KUBGRAD4:
                case AlignmentElement.KUBGRAD5:
                case AlignmentElement.CubicTransition:
                case AlignmentElement.CubicParabola:
                case AlignmentElement.BlochTransition:
                case AlignmentElement.BloskeTransition:
                case AlignmentElement.HELMERT:
                case AlignmentElement.HelmertTransition:
                case AlignmentElement.ParabolicTransition:
                    return 5;
                case AlignmentElement.SinusoidalTransition:
                    return 6;
                default:
                    return 21;
            }
        }

        public double StatMinK
        {
            get { return K.Count > 0 ? K[0].station : double.NaN; }
        }

        public double StatMaxK
        {
            get { return K.Count > 0 ? K[K.Count - 1].station + K[K.Count - 1].laenge : double.NaN; }
        }

        public void getValidStationRange(ref double min, ref double max)
        {
            min = StatMinK;
            max = StatMaxK;
        }

        public void lesenHoehenband(List<VertAlignment> points)
        {
            H = new List<ELEMENT_HOEHE>();
            foreach (var p in points)
                H.Add(new ELEMENT_HOEHE { station = p.Station, hoehe = p.Height, radius = p.Radius });
        }

        internal void SetCant(List<CantAlignment> points)
        {
            U = new List<ELEMENT_UEBER>();
            foreach (var p in points)
                U.Add(new ELEMENT_UEBER { station = p.Station, ueber1 = p.CantLeft, ueber2 = p.CantRight, art = (int)p.Element });
        }

        internal void SetGauge(List<GaugeExpansion> points)
        {
            A = new List<ELEMENT_AW>();
            foreach (var p in points)
                A.Add(new ELEMENT_AW { station = p.Station, Awlinks = p.ExpansionLeft, Awrechts = p.ExpansionRight });
        }

        #region horizontal geometry

        private const double Tol = 0.0005;

        private int ElementAt(double station)
        {
            for (int i = 0; i < _elements.Count; i++)
            {
                var e = _elements[i];
                if (station >= e.Station - Tol && station <= e.Station + e.Length + Tol)
                    return i;
            }
            return -1;
        }

        private static double Inverse(double r)
        {
            return r == 0 ? 0 : 1.0 / r;
        }

        /// <summary>
        /// Share of the way from start to end curvature after the part t (0..1) of the element.
        /// </summary>
        private static double Shape(AlignmentElement type, double t)
        {
            switch (type)
            {
                case AlignmentElement.KUBGRAD2:
                case AlignmentElement.BlochTransition:
                case AlignmentElement.BloskeTransition:
                    return t * t * (3 - 2 * t);
                case AlignmentElement.SinusoidalTransition:
                    return t - Math.Sin(2 * Math.PI * t) / (2 * Math.PI);
                case AlignmentElement.HELMERT:
                case AlignmentElement.HelmertTransition:
                case AlignmentElement.ParabolicTransition:
                    return t < 0.5 ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);
                default:
                    return t;
            }
        }

        private static double Curvature(HorAlignment e, double d)
        {
            if (e.Element == AlignmentElement.LINE)
                return 0;
            double k1 = Inverse(e.StartRadius);
            double k2 = Inverse(e.Endradius);
            if (e.Element == AlignmentElement.CIRCLE || e.Element == AlignmentElement.Curve || e.Length <= 0)
                return k1 != 0 ? k1 : k2;
            return k1 + (k2 - k1) * Shape(e.Element, Math.Max(0, Math.Min(1, d / e.Length)));
        }

        private static double BearingAt(HorAlignment e, double d)
        {
            // Simpson's rule; exact for the polynomial shapes.
            const int n = 16;
            double h = d / n, sum = Curvature(e, 0) + Curvature(e, d);
            for (int i = 1; i < n; i++)
                sum += (i % 2 == 1 ? 4 : 2) * Curvature(e, i * h);
            return e.Bearing + sum * h / 3;
        }

        private static void PointAt(HorAlignment e, double d, out double east, out double north, out double bearing)
        {
            int n = 2 * Math.Max(1, (int)Math.Ceiling(Math.Abs(d) / 10));
            double h = d / n, se = 0, sn = 0;
            for (int i = 0; i <= n; i++)
            {
                double w = (i == 0 || i == n) ? 1 : (i % 2 == 1 ? 4 : 2);
                double b = BearingAt(e, i * h);
                se += w * Math.Sin(b);
                sn += w * Math.Cos(b);
            }
            east = e.East + se * h / 3;
            north = e.North + sn * h / 3;
            bearing = BearingAt(e, d);
        }

        /// <summary>
        /// Plan point, height (when the vertical points reach the station) and bearing in radians
        /// at a station; ERROR outside the elements.
        /// </summary>
        public RETURNCODE berechnePunkt(double station, Coo3D point, ref double bearing)
        {
            int i = ElementAt(station);
            if (i < 0)
                return RETURNCODE.ERROR;
            double e, n, b;
            PointAt(_elements[i], station - _elements[i].Station, out e, out n, out b);
            point.dEast = e;
            point.dNorth = n;
            double h = Height(station);
            point.dHeight = double.IsNaN(h) ? 0 : h;
            bearing = b;
            return RETURNCODE.OK;
        }

        /// <summary>
        /// Direction of the curvature at a station: KZ on a straight or outside the elements.
        /// </summary>
        public Kruemmung bestimmeKruemmung(double station, double tolerance)
        {
            int i = ElementAt(station);
            double k = i < 0 ? 0 : Curvature(_elements[i], station - _elements[i].Station);
            if (Math.Abs(k) < 1e-9)
                return Kruemmung.KZ;
            return k > 0 ? Kruemmung.KR : Kruemmung.KL;
        }

        internal double CurvatureAt(double station)
        {
            int i = ElementAt(station);
            return i < 0 ? double.NaN : Curvature(_elements[i], station - _elements[i].Station);
        }

        /// <summary>
        /// Station whose perpendicular passes through the point, or NaN when none lies within
        /// Bordervalue.
        /// </summary>
        internal double Project(double east, double north)
        {
            double best = double.NaN, bestDist = double.MaxValue;
            foreach (var el in _elements)
            {
                double a = 0, b = el.Length;
                double fa = Along(el, a, east, north), fb = Along(el, b, east, north);
                if (fa < -Tol || fb > Tol)
                    continue;
                for (int it = 0; it < 60 && b - a > 1e-7; it++)
                {
                    double m = 0.5 * (a + b);
                    if (Along(el, m, east, north) > 0)
                        a = m;
                    else
                        b = m;
                }
                double d = 0.5 * (a + b), pe, pn, pb;
                PointAt(el, d, out pe, out pn, out pb);
                double dist = Math.Sqrt((east - pe) * (east - pe) + (north - pn) * (north - pn));
                if (dist <= Bordervalue && dist < bestDist)
                {
                    bestDist = dist;
                    best = el.Station + d;
                }
            }
            return best;
        }

        private static double Along(HorAlignment el, double d, double east, double north)
        {
            double pe, pn, b;
            PointAt(el, d, out pe, out pn, out b);
            return (east - pe) * Math.Sin(b) + (north - pn) * Math.Cos(b);
        }

        public static double ChanaigeStationToGeomStation(CTrasse achse, CTrasse kilometer, double station, double offset, CALC_STATION_MODE mode)
        {
            if (achse == null)
                return double.NaN;
            if (kilometer == null || kilometer == achse)
                return station;
            var p = new Coo3D();
            double b = 0;
            if (kilometer.berechnePunkt(station, p, ref b) != RETURNCODE.OK)
                return double.NaN;
            return achse.Project(p.dEast + offset * Math.Sin(b + Math.PI / 2), p.dNorth + offset * Math.Cos(b + Math.PI / 2));
        }

        public static double GeomStationToChanaigeStation(CTrasse achse, CTrasse kilometer, double localStation, Coo3D point, CALC_STATION_MODE mode)
        {
            if (achse == null)
                return double.NaN;
            double b = 0;
            if (achse.berechnePunkt(localStation, point, ref b) != RETURNCODE.OK)
                return double.NaN;
            if (kilometer == null || kilometer == achse)
                return localStation;
            return kilometer.Project(point.dEast, point.dNorth);
        }

        #endregion

        #region height, cant and gauge

        /// <summary>
        /// Height at a station from the vertical points, NaN outside them.
        /// </summary>
        internal double Height(double station)
        {
            if (H.Count == 0 || station < H[0].station - Tol || station > H[H.Count - 1].station + Tol)
                return double.NaN;
            if (H.Count == 1)
                return H[0].hoehe;
            int i = 0;
            while (i < H.Count - 2 && station > H[i + 1].station)
                i++;
            double h = H[i].hoehe + Grade(i) * (station - H[i].station);
            for (int j = Math.Max(1, i); j <= Math.Min(H.Count - 2, i + 1); j++)
            {
                double g1 = Grade(j - 1), g2 = Grade(j);
                double t = Math.Abs(H[j].radius) * Math.Abs(g2 - g1) / 2;
                if (t > 0 && station > H[j].station - t && station < H[j].station + t)
                {
                    double x = station - H[j].station + t;
                    return H[j].hoehe + g1 * (station - H[j].station) + (g2 - g1) * x * x / (4 * t);
                }
            }
            return h;
        }

        private double Grade(int i)
        {
            double ds = H[i + 1].station - H[i].station;
            return ds == 0 ? 0 : (H[i + 1].hoehe - H[i].hoehe) / ds;
        }

        /// <summary>
        /// Raises of the left and right rail at a station; false outside the cant points.
        /// </summary>
        internal bool Raises(double station, out double left, out double right)
        {
            left = right = double.NaN;
            if (U.Count == 0 || station < U[0].station - Tol || station > U[U.Count - 1].station + Tol)
                return false;
            if (U.Count == 1)
            {
                left = U[0].ueber1;
                right = U[0].ueber2;
                return true;
            }
            int i = 0;
            while (i < U.Count - 2 && station > U[i + 1].station)
                i++;
            double ds = U[i + 1].station - U[i].station;
            double t = ds <= 0 ? 1 : Math.Max(0, Math.Min(1, (station - U[i].station) / ds));
            double f = Shape((AlignmentElement)U[i].art, t);
            left = U[i].ueber1 + (U[i + 1].ueber1 - U[i].ueber1) * f;
            right = U[i].ueber2 + (U[i + 1].ueber2 - U[i].ueber2) * f;
            return true;
        }

        /// <summary>
        /// Cant at a station: the raise of the right and of the left rail, the cant (their
        /// difference) and the raise both rails share, which moves the height of a cant ramp.
        /// </summary>
        public RETURNCODE ErmittleUe(double station, ref double ueRight, ref double ueLeft, ref double rampHeight,
            ref double rampMovementHeight, ref CALC_ISOLAGE isolage)
        {
            double left, right;
            if (!Raises(station, out left, out right))
            {
                isolage = CALC_ISOLAGE.U_INVALID;
                return RETURNCODE.ERROR;
            }
            ueRight = right;
            ueLeft = left;
            rampHeight = Math.Abs(right - left);
            rampMovementHeight = Common(left, right);
            isolage = CALC_ISOLAGE.UNBEFANNT;
            return RETURNCODE.OK;
        }

        private static double Common(double left, double right)
        {
            if (left >= 0 && right >= 0)
                return Math.Min(left, right);
            if (left <= 0 && right <= 0)
                return Math.Max(left, right);
            return 0;
        }

        /// <summary>
        /// Cant angle in radians at a station: the raise of the right rail over the left one
        /// across the cant base.
        /// </summary>
        public RETURNCODE NeigungInStation(double station, ref double cant)
        {
            double left, right;
            if (!Raises(station, out left, out right))
                return RETURNCODE.ERROR;
            cant = Math.Asin(Math.Max(-1, Math.Min(1, (right - left) / BasisUE)));
            return RETURNCODE.OK;
        }

        /// <summary>
        /// Raise of the left rail (height), of the right rail (supra), their change per metre
        /// (dhx, dhy) and the cant (dsupra) at a station.
        /// </summary>
        public RETURNCODE UeberhoehungInStation(double station, ref double height, ref double dhx, ref double supra,
            ref double dhy, ref double dsupra)
        {
            double left, right, left2, right2;
            if (!Raises(station, out left, out right))
                return RETURNCODE.ERROR;
            height = left;
            supra = right;
            dsupra = right - left;
            dhx = dhy = 0;
            if (Raises(station + 0.001, out left2, out right2))
            {
                dhx = (left2 - left) / 0.001;
                dhy = (right2 - right) / 0.001;
            }
            return RETURNCODE.OK;
        }

        /// <summary>
        /// Gauge widening of both rails at a station, zero outside the widening points.
        /// </summary>
        internal double GaugeWidening(double station)
        {
            if (A.Count == 0 || station < A[0].station || station > A[A.Count - 1].station)
                return 0;
            int i = 0;
            while (i < A.Count - 2 && station > A[i + 1].station)
                i++;
            if (A.Count == 1)
                return A[0].Awlinks + A[0].Awrechts;
            double ds = A[i + 1].station - A[i].station;
            double t = ds <= 0 ? 1 : (station - A[i].station) / ds;
            return (A[i].Awlinks + A[i].Awrechts) * (1 - t) + (A[i + 1].Awlinks + A[i + 1].Awrechts) * t;
        }

        #endregion

        #region main points

        internal MainPointList HorizontalMainPoints()
        {
            var list = new MainPointList();
            for (int i = 0; i < _elements.Count; i++)
            {
                var e = _elements[i];
                HAUPTPKTBEZ typ;
                switch (e.Element)
                {
                    case AlignmentElement.LINE:
                    case AlignmentElement.STRAIGHT:
                        typ = HAUPTPKTBEZ.ANFANG_GERADE;
                        break;
                    case AlignmentElement.CIRCLE:
                    case AlignmentElement.Curve:
                        typ = HAUPTPKTBEZ.BEGINN_BOGEN;
                        break;
                    default:
                        typ = HAUPTPKTBEZ.BEGINN_KLOTHOIDE;
                        break;
                }
                list.Add(new ELEMENT_HPTPKT { station = e.Station, stationgeom = e.Station, typ = typ });
            }
            if (_elements.Count > 0)
            {
                var last = _elements[_elements.Count - 1];
                list.Add(new ELEMENT_HPTPKT { station = last.Station + last.Length, stationgeom = last.Station + last.Length, typ = HAUPTPKTBEZ.ENDE_GERADE });
            }
            return list;
        }

        /// <summary>
        /// Start and end of the grade line, gradient changes, and start and end of each rounding.
        /// </summary>
        internal MainPointList VerticalMainPoints()
        {
            var list = new MainPointList();
            for (int j = 0; j < H.Count; j++)
            {
                double s = H[j].station;
                if (j == 0 || j == H.Count - 1)
                {
                    list.Add(new ELEMENT_HPTPKT { station = s, stationgeom = s, typ = j == 0 ? HAUPTPKTBEZ.HMP_GRADIENT_START : HAUPTPKTBEZ.HMP_GRADIENT_END });
                    continue;
                }
                double t = Math.Abs(H[j].radius) * Math.Abs(Grade(j) - Grade(j - 1)) / 2;
                if (t > 0)
                    list.Add(new ELEMENT_HPTPKT { station = s - t, stationgeom = s - t, typ = HAUPTPKTBEZ.HMP_BEGIN_OF_CURVE });
                list.Add(new ELEMENT_HPTPKT { station = s, stationgeom = s, typ = HAUPTPKTBEZ.HMP_NEIGUNGSWEch });
                if (t > 0)
                    list.Add(new ELEMENT_HPTPKT { station = s + t, stationgeom = s + t, typ = HAUPTPKTBEZ.HMP_END_OF_CURVE });
            }
            return list;
        }

        /// <summary>
        /// Start and end of each cant ramp (a stretch where a rail raise changes).
        /// </summary>
        internal MainPointList CantMainPoints()
        {
            var list = new MainPointList();
            for (int j = 0; j < U.Count; j++)
            {
                bool rampBefore = j > 0 && Changes(U[j - 1], U[j]);
                bool rampAfter = j < U.Count - 1 && Changes(U[j], U[j + 1]);
                double s = U[j].station;
                if (rampBefore)
                    list.Add(new ELEMENT_HPTPKT { station = s, stationgeom = s, typ = HAUPTPKTBEZ.RAMPE_END });
                if (rampAfter)
                    list.Add(new ELEMENT_HPTPKT { station = s, stationgeom = s, typ = HAUPTPKTBEZ.RAMPE_START });
            }
            return list;
        }

        private static bool Changes(ELEMENT_UEBER a, ELEMENT_UEBER b)
        {
            return Math.Abs(a.ueber1 - b.ueber1) > 1e-6 || Math.Abs(a.ueber2 - b.ueber2) > 1e-6;
        }

        #endregion
    }

    public class MainPointList : List<CTrasse.ELEMENT_HPTPKT>
    {
    }
}
