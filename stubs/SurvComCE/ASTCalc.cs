/*
 * Replacement for the calculator of the absent survey engine (ASTCalc.CGedoCalc and its point
 * and result records), written from what part 044 calls. CGedoCalc reads the design files of one
 * track (.tdt axis, optional .tdt chainage line, .hdt heights, .udt cant, .spa gauge widening;
 * layouts in CCommon.cs), puts the heights, cant and widening on the axis or on the chainage
 * line as the "...ZuKmtr" switches say, and Transform gives the reference-line point, cant and
 * gauge at an internal chainage, computed by CTrasse.
 */
using System;
using SurvComCE.CCommon;
using SurvComCE.Berechnung;

namespace ASTCalc
{
    public class GedoException : Exception
    {
        public GedoException(string code, string message) : base(message)
        {
            Code = code;
        }

        public string Code { get; private set; }
    }

    public class AIPoint
    {
        public AIPoint()
        {
        }

        public AIPoint(string name, double east, double north, double elevation)
        {
            Name = name;
            East = east;
            North = north;
            Elevation = elevation;
        }

        public AIPoint(string name, double east, double north, double elevation, double th)
            : this(name, east, north, elevation)
        {
            TH = th;
        }

        public string Name { get; set; }
        public double East { get; set; }
        public double North { get; set; }
        public double Elevation { get; set; }
        public double TH { get; set; }
    }

    public class TrafoRecord
    {
        public double Station { get; set; }
        public double StationOnChainage { get; set; }
        public AIPoint RefLinePoint { get; set; }
        public double RefCant { get; set; }
        public double RefGauge { get; set; }
        public CTrasse.Direction HeightRefLine { get; set; }
        public CTrasse.Direction PositionRefLine { get; set; }
    }

    public class CGedoCalc
    {
        public enum ALIGNMENT_TYPE
        {
            HORIZONTAL_ALIGNMENT = 1,
            HORZ = 1,
            HORIZONTAL = 1,
            ALING_TYPE_VERTICAL = 2,
            VERT = 2,
            VERTICAL = 2,
            CANT = 3,
            ALING_TYPE_LEFT = 4,
            ALING_TYPE_RIGHT = 5
        }

        public CTrasse Achse { get; private set; }
        public CTrasse Kilometer { get; private set; }
        public CTrasse.Direction DirRefRail { get; set; }
        public CTrasse.Direction ElevRefRail { get; set; }
        public string HorAlignmentFile { get; private set; }
        public string HorAlignmentKmFile { get; private set; }
        public bool IndBerKmtr { get; set; }
        public bool GradBezugZuKmtr { get; set; }
        public bool UeBezugZuKmtr { get; set; }
        public bool GaugeExpanZuKmtr { get; set; }
        public bool BerSenkGrad { get; set; }
        public bool BerSenkZurUe { get; set; }
        public double BorderValue { get; set; }

        public CGedoCalc()
        {
            HorAlignmentFile = "";
            HorAlignmentKmFile = "";
            BorderValue = 100;
            DirRefRail = CTrasse.Direction.NULL;
            ElevRefRail = CTrasse.Direction.NULL;
        }

        public CGedoCalc(bool indBerKmtr, bool gradBezugZuKmtr, bool berSenkGrad, bool ueBezugZuKmtr, bool berSenkZurUe,
            bool allowNegativeCant, string horAlignmentFile, string horAlignmentKmFile, string vertAlignmentFile, string cantAlignmentFile)
            : this(indBerKmtr, gradBezugZuKmtr, berSenkGrad, ueBezugZuKmtr, berSenkZurUe, allowNegativeCant, false,
                horAlignmentFile, horAlignmentKmFile, vertAlignmentFile, cantAlignmentFile, "")
        {
        }

        public CGedoCalc(bool indBerKmtr, bool gradBezugZuKmtr, bool berSenkGrad, bool ueBezugZuKmtr, bool berSenkZurUe,
            bool allowNegativeCant, bool gaugeExpanZuKmtr, string horAlignmentFile, string horAlignmentKmFile,
            string vertAlignmentFile, string cantAlignmentFile, string gaugeFile) : this()
        {
            IndBerKmtr = indBerKmtr;
            GradBezugZuKmtr = gradBezugZuKmtr;
            BerSenkGrad = berSenkGrad;
            UeBezugZuKmtr = ueBezugZuKmtr;
            BerSenkZurUe = berSenkZurUe;
            GaugeExpanZuKmtr = gaugeExpanZuKmtr;
            HorAlignmentFile = horAlignmentFile ?? "";
            HorAlignmentKmFile = horAlignmentKmFile ?? "";
            try
            {
                Achse = new CTrasse(HorAlignmentFile);
                Kilometer = HorAlignmentKmFile != "" && HorAlignmentKmFile != HorAlignmentFile && System.IO.File.Exists(HorAlignmentKmFile)
                    ? new CTrasse(HorAlignmentKmFile)
                    : Achse;
            }
            catch (CTrasse.CTrasse_Exception e)
            {
                throw new GedoException("-1", e.Message);
            }
            if (!string.IsNullOrEmpty(vertAlignmentFile) && System.IO.File.Exists(vertAlignmentFile))
                (GradBezugZuKmtr ? Kilometer : Achse).lesenHoehenband(AlignmentdataHandling.ReadHdt(vertAlignmentFile));
            if (!string.IsNullOrEmpty(cantAlignmentFile) && System.IO.File.Exists(cantAlignmentFile))
            {
                var cant = AlignmentdataHandling.ReadUdt(cantAlignmentFile);
                if (!allowNegativeCant)
                    foreach (var c in cant)
                    {
                        c.CantLeft = Math.Max(0, c.CantLeft);
                        c.CantRight = Math.Max(0, c.CantRight);
                    }
                (UeBezugZuKmtr ? Kilometer : Achse).SetCant(cant);
            }
            if (!string.IsNullOrEmpty(gaugeFile) && System.IO.File.Exists(gaugeFile))
                (GaugeExpanZuKmtr ? Kilometer : Achse).SetGauge(AlignmentdataHandling.ReadSpa(gaugeFile));
        }

        private double AxisStation(double internalChainage)
        {
            return CTrasse.ChanaigeStationToGeomStation(Achse, Kilometer, internalChainage, 0, (CTrasse.CALC_STATION_MODE)(IndBerKmtr ? 1 : 0));
        }

        /// <summary>
        /// Reference-line point, cant and gauge at an internal chainage. The height and the cant
        /// are taken at the chainage-line station or at the axis station, as the switches say;
        /// RefCant is the raise of the right rail minus that of the left, NaN where no cant is
        /// given. The height reference is ElevRefRail, else the lower rail, the left one where
        /// both lie level, and NULL where no cant is given.
        /// Throws ArgumentOutOfRangeException off the axis.
        /// </summary>
        public TrafoRecord Transform(double internalChainage, double refGauge, double incBase)
        {
            if (Achse == null)
                throw new InvalidOperationException("No alignment loaded");
            double station = AxisStation(internalChainage);
            var p = new Coo3D();
            double bearing = 0;
            if (double.IsNaN(station) || Achse.berechnePunkt(station, p, ref bearing) != SurvComCE.RETURNCODE.OK)
                throw new ArgumentOutOfRangeException("internalChainage");
            double height = GradBezugZuKmtr ? Kilometer.Height(internalChainage) : Achse.Height(station);
            double left, right;
            bool hasCant = (UeBezugZuKmtr ? Kilometer : Achse).Raises(UeBezugZuKmtr ? internalChainage : station, out left, out right);
            double widening = (GaugeExpanZuKmtr ? Kilometer : Achse).GaugeWidening(GaugeExpanZuKmtr ? internalChainage : station);
            var heightRef = ElevRefRail;
            if (heightRef == CTrasse.Direction.NULL && hasCant)
                heightRef = right > left + 1e-9 ? CTrasse.Direction.LEFT : (left > right + 1e-9 ? CTrasse.Direction.RIGHT : CTrasse.Direction.LEFT);
            return new TrafoRecord
            {
                Station = station,
                StationOnChainage = internalChainage,
                RefLinePoint = new AIPoint("", p.dEast, p.dNorth, height, 0),
                RefCant = hasCant ? right - left : double.NaN,
                RefGauge = refGauge + widening,
                HeightRefLine = heightRef,
                PositionRefLine = DirRefRail
            };
        }

        public MainPointList GetMainPoints(ALIGNMENT_TYPE alignmentType)
        {
            switch (alignmentType)
            {
                case ALIGNMENT_TYPE.HORZ:
                    return Achse == null ? new MainPointList() : Achse.HorizontalMainPoints();
                case ALIGNMENT_TYPE.VERT:
                    return Achse == null ? new MainPointList() : (GradBezugZuKmtr ? Kilometer : Achse).VerticalMainPoints();
                case ALIGNMENT_TYPE.CANT:
                    return Achse == null ? new MainPointList() : (UeBezugZuKmtr ? Kilometer : Achse).CantMainPoints();
                default:
                    return new MainPointList();
            }
        }

        /// <summary>
        /// The main point nearest to the chainage within range, or an empty one.
        /// </summary>
        public CTrasse.ELEMENT_HPTPKT MainPointInformation(ALIGNMENT_TYPE alignmentType, double internalChainage, double range)
        {
            var result = new CTrasse.ELEMENT_HPTPKT();
            double best = double.MaxValue;
            foreach (var mp in GetMainPoints(alignmentType))
            {
                double d = Math.Abs(mp.station - internalChainage);
                if (d <= range && d < best)
                {
                    best = d;
                    result = mp;
                }
            }
            return result;
        }
    }
}
