/*
 * Wraps an ASTCalc CGedoCalc engine as an IAlignment and prepares its input files so that the
 * engine is given jump-free stations. The constructor reads the chainage-line file first to build
 * the station-equation list and shift later stations, then rewrites the vertical, cant and gauge
 * files into temporary copies with matching shifts. It hands the original or copied paths to
 * CGedoCalc, deletes the copies and converts the horizontal main points to internal chainage.
 * After that, internal chainage is the continuous coordinate most queries take, and the equation
 * list maps it to and from the global chainage found in the files; overlapping jumps give two
 * internal answers. When the circular vertical-curve type is chosen, a separate calculator can
 * override the elevations ASTCalc returns.
 */
using System;
using Brimeto.Rw.JalneLin.Common;
using Brimeto.Rw.JalneLin.Interfaces;
using ASTCalc;
using SurvComCE.Berechnung;
using SurvComCE.CAlignmStruct;
using System.Collections.Generic;
using System.IO;


namespace Brimeto.Rw.JalneLin.Alignments
{
    /// <summary>
    /// Holds one CGedoCalc in _Alignment and keeps beside it the station-equation list and the
    /// horizontal main points, which it builds itself instead of asking the engine; members take
    /// either internal chainage or an axis station, as their parameter names say.
    /// </summary>
    class AstCalcAlignment : IAlignment
    {
        #region private members
        //
        // AST calculator alignment - Calls ASTCalc for calculation
        //
        private const bool AllowNegativeCant = true;
        #region AST calculator
        /// <summary>
        /// Built only when the vertical curve type is CIRCLE and the engine has both an axis and a
        /// chainage line; otherwise it stays null and elevations come from ASTCalc alone.
        /// </summary>
        private readonly global::JalneLin.VerticalCurve.VertAlignCalculator _VertCalc;
        protected readonly CGedoCalc _Alignment;
        /// <summary>
        /// Multiplying radians by 200/π gives gon, so dividing a file bearing by RHO yields radians
        /// for the engine and multiplying by RHO converts back.
        /// </summary>
        protected const double RHO = 200 / Math.PI;  // = 63.66197723675813
        /// <summary>
        /// Paths as given to the constructor; deleteTempFiles builds the temporary names from them
        /// by appending ".tmp", so they must not change after construction.
        /// </summary>
        protected readonly string _HorAlignmentFile = "";
        protected readonly string _HorAlignmentKmFile = "";
        protected readonly string _VertAlignmentFile = "";
        protected readonly string _CantAlignmentFile = "";
        protected readonly string _GaugeExtensionFile = "";
        protected string _PrecamberFile = "";
        /// <summary>
        /// Chainage jumps taken from the EQULITYLONG records of the chainage-line file, in file
        /// order; an empty list makes internal and global chainage the same number.
        /// </summary>
        protected StationEquationList _SeqList = new StationEquationList();
        /// <summary>
        /// Filled by readHA in axis stations and rewritten to internal chainage by
        /// updateMainPointList; MainPointInformation relies on it being ordered by station.
        /// </summary>
        protected MainPointList _HorMainPointList = new MainPointList();
        protected List<IPrecamberRecord> _PrecamberRecords = new List<IPrecamberRecord>(1);
        /// <summary>
        /// Axis extents from readHA, first element station to last station plus length; they become
        /// the stations of the default vertical and cant files.
        /// </summary>
        protected double _AxisStart = double.NaN;
        protected double _AxisEnd = double.NaN;
        /// <summary>
        /// Chainage-line extents from readKM; they stay NaN when that file does not exist or has no
        /// usable element, and readVA, readCA and readGauge then throw.
        /// </summary>
        protected double _KmStart = double.NaN;
        protected double _KmEnd = double.NaN;

        #endregion
        #endregion
        #region ctors
        /// <summary>
        /// Creates an engine with no alignment files and no reference rail on either side; the file
        /// fields stay empty and _VertCalc stays null.
        /// </summary>
        public AstCalcAlignment()
        {
            _Alignment = new CGedoCalc();
            _Alignment.DirRefRail = CTrasse.Direction.NULL;
            _Alignment.ElevRefRail = CTrasse.Direction.NULL;
        }
        /// <summary>
        /// Forwards with a parabolic vertical curve and a maximum offset of 100.
        /// </summary>
        [Obsolete("Use ctor with VerticalCurveType")]
        public AstCalcAlignment(bool indBerKmtr, bool gradBezugZuKmtr, bool berSenkGrad, bool ueBezugZuKmtr, bool berSenkZurUe, bool gaugeExtZuKmtr,
            String horAlignmentFile, String horAlignmentKmFile, String vertAlignmentFile, String cantAlignmentFile, String gaugeExtFile)
            : this(indBerKmtr, gradBezugZuKmtr, berSenkGrad, ueBezugZuKmtr, berSenkZurUe, gaugeExtZuKmtr, horAlignmentFile, horAlignmentKmFile, vertAlignmentFile, cantAlignmentFile, gaugeExtFile, VerticalCurveType.PARABOLA, 100)
        { }

        /// <summary>
        /// Forwards with a maximum offset of 100.
        /// </summary>
        public AstCalcAlignment(bool indBerKmtr, bool gradBezugZuKmtr, bool berSenkGrad, bool ueBezugZuKmtr, bool berSenkZurUe, bool gaugeExtZuKmtr,
            String horAlignmentFile, String horAlignmentKmFile, String vertAlignmentFile, String cantAlignmentFile, String gaugeExtFile, VerticalCurveType verticalCurveType)
            : this(indBerKmtr, gradBezugZuKmtr, berSenkGrad, ueBezugZuKmtr, berSenkZurUe, gaugeExtZuKmtr, horAlignmentFile, horAlignmentKmFile, vertAlignmentFile, cantAlignmentFile, gaugeExtFile, verticalCurveType, 100)
        { }

        /// <summary>
        /// The order is fixed: readKM must run first because readVA, readCA and readGauge need its
        /// jump list and extents, and readHA must run before the default files are written because
        /// they use the axis extents. The engine is then built from whichever original or temporary
        /// paths apply, the temporaries are deleted, and the main points are converted last because
        /// that conversion needs the engine's axis and chainage line.
        /// </summary>
        public AstCalcAlignment(bool indBerKmtr, bool gradBezugZuKmtr, bool berSenkGrad, bool ueBezugZuKmtr, bool berSenkZurUe, bool gaugeExtZuKmtr,
            String horAlignmentFile, String horAlignmentKmFile, String vertAlignmentFile, String cantAlignmentFile, String gaugeExtFile, VerticalCurveType verticalCurveType, double maxOffsetValue)
        {
            _HorAlignmentFile = horAlignmentFile;
            _HorAlignmentKmFile = horAlignmentKmFile;
            _VertAlignmentFile = vertAlignmentFile;
            _CantAlignmentFile = cantAlignmentFile;
            _GaugeExtensionFile = gaugeExtFile;
            // These start as the original paths and get ".tmp" appended only when the matching
            // reader wrote a shifted copy, so the engine reads a copy only when jumps exist and
            // that alignment is referenced to the chainage line.
            String tmpKm = horAlignmentKmFile;
            String tmpVa = vertAlignmentFile;
            String tmpCa = cantAlignmentFile;
            String tmpGauge = gaugeExtFile;
            readKM(horAlignmentKmFile);
            readHA(horAlignmentFile);
            // readKM writes its .tmp copy only when jumps exist, so the suffix is only added
            // inside this branch.
            if (_SeqList.Count > 0)
            {
                tmpKm += ".tmp";
                // Vertical records given in axis stations are left as they are; readHA rejects
                // jumps in the horizontal file, so only chainage-line stations need shifting.
                if (gradBezugZuKmtr)
                {
                    readVA(vertAlignmentFile);
                    tmpVa += ".tmp";
                }
                if (ueBezugZuKmtr)
                {
                    readCA(cantAlignmentFile);
                    tmpCa += ".tmp";
                }
                // The gauge file is only shifted when one was given and gauge widening is
                // referenced to the chainage line.
                if (gaugeExtZuKmtr && _GaugeExtensionFile != "")
                {
                    readGauge(_GaugeExtensionFile);
                    tmpGauge += ".tmp";
                }
            }
            // With no vertical or cant file but a horizontal one, a default file is written beside
            // the horizontal file so the engine still receives all inputs; their stations are axis
            // stations, so they are not referenced to the chainage line.
            if (_VertAlignmentFile == "" && _HorAlignmentFile != "")
            {
                tmpVa = horAlignmentFile + ".hdt.tmp";
                gradBezugZuKmtr = false;
                writeDefaultVA(tmpVa);
            }
            if (_CantAlignmentFile == "" && _HorAlignmentFile != "")
            {
                tmpCa = horAlignmentFile + ".udt.tmp";
                ueBezugZuKmtr = false;
                writeDefaultCA(tmpCa);
            }
            // Without a horizontal file nothing is loaded into the engine.
            if (_HorAlignmentFile == "")
            {
                _Alignment = new CGedoCalc();
            }
            else if (_GaugeExtensionFile == "")
            {
                _Alignment = new CGedoCalc(indBerKmtr, gradBezugZuKmtr, berSenkGrad, ueBezugZuKmtr, berSenkZurUe, AllowNegativeCant, horAlignmentFile, tmpKm, tmpVa, tmpCa);
                // Reference rails are reset to NULL after each file-based construction, as in the
                // parameterless constructor.
                _Alignment.DirRefRail = CTrasse.Direction.NULL;
                _Alignment.ElevRefRail = CTrasse.Direction.NULL;
            }
            else
            {
                _Alignment = new CGedoCalc(indBerKmtr, gradBezugZuKmtr, berSenkGrad, ueBezugZuKmtr, berSenkZurUe, AllowNegativeCant, gaugeExtZuKmtr, horAlignmentFile, tmpKm, tmpVa, tmpCa, tmpGauge);
                _Alignment.DirRefRail = CTrasse.Direction.NULL;
                _Alignment.ElevRefRail = CTrasse.Direction.NULL;
            }

            VerticalCurveType = verticalCurveType;

            // The axis and chainage checks keep the vertical calculator from being built on an
            // engine that loaded nothing.
            if (verticalCurveType == VerticalCurveType.CIRCLE
                                && this.Axis != null && this.Chainage != null)
            {
                //     create the vertical alignment calculator
                _VertCalc = new global::JalneLin.VerticalCurve.VertAlignCalculator();
                _VertCalc.GenerateVertAlignElemList(_Alignment, gradBezugZuKmtr, verticalCurveType);
            }

            // Values outside 1 to 2000 fall back to 100, so 0.5 and 5000 both become 100 while 250
            // is kept.
            double maxOffsetValueNew = maxOffsetValue;
            if (maxOffsetValue >= 1.0 && maxOffsetValue <= 2000)
            {
                maxOffsetValueNew = maxOffsetValue;
            }
            else
            {
                // default value
                maxOffsetValueNew = 100;
            }

            // The engine, its axis and its chainage line are only updated when the new value
            // differs from the engine's current one by more than 0.001; the axis and chainage line
            // are skipped when null.
            if (Math.Abs(maxOffsetValueNew - _Alignment.BorderValue) > 0.001)
            {
                _Alignment.BorderValue = maxOffsetValueNew;
                if (_Alignment.Achse != null)
                {
                    _Alignment.Achse.Bordervalue = maxOffsetValueNew;
                }
                if (_Alignment.Kilometer != null)
                {
                    _Alignment.Kilometer.Bordervalue = maxOffsetValueNew;
                }
            }

            // Runs after the engine has read its inputs, so the shifted copies are no longer
            // needed; the boolean result is ignored, and a failed delete leaves copies on disk.
            deleteTempFiles();
            // Needs _Alignment in place because LocalToInternalChainage reads its axis and
            // chainage line.
            updateMainPointList();
        }

        /// <summary>
        /// Gets a value indicating whether the alignment has chainage jumps.
        /// </summary>
        /// <value><c>true</c> if the alignment has chainage jumps; otherwise, <c>false</c>.</value>
        public bool ContainsChainageJumps
        {
            get
            {
                // True only when readKM found at least one EQULITYLONG record.
                return (_SeqList.Count > 0);
            }
        }
        #endregion
        #region Trafos
        /// <summary>
        /// Cartesian-to-alignment transforms throw NotSupportedException here unless a subclass
        /// overrides them.
        /// </summary>
        public virtual TrafoResult Cart2Align(Measurement m, double refGauge, double incBase)
        {
            throw new NotSupportedException();
        }
        public virtual TrafoResult Cart2Align(Measurement m, Parameter p)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Returns the reference-line point at an internal chainage from ASTCalc's Transform. For a
        /// circular vertical curve it then replaces that point's elevation with the circle
        /// elevation plus any ramp offset, and it stores the given refGauge on the result.
        /// </summary>
        public virtual TrafoResult Align2Cart(double internalChainage, double lateral, double height, double refGauge, double incBase)
        {
            // Uses exact comparison, so even tiny non-zero offsets are rejected.
            if (!lateral.Equals(0d) || !height.Equals(0d))
            {
                // ASTCalc trafo call supports dq,dh = 0,0.
                throw new ArgumentOutOfRangeException("lateral", "only zero dq,dh are supported");
            }
            var tr = new TrafoResultMinimal(_Alignment.Transform(internalChainage, refGauge, incBase));



            double elevCircle, deltaElev;
            // The second out value is not needed here; a failed or rejected lookup keeps ASTCalc's
            // elevation.
            if (this.TryGetDhForVerticalCircleRounding(internalChainage, tr, out elevCircle, out deltaElev))
            {
                tr.RefLinePoint.Elevation = elevCircle;
            }
            tr.RefGauge = refGauge;
            return tr;
        }
        /// <summary>
        /// Chooses which chainage the vertical calculator is asked for: internal chainage when the
        /// vertical alignment is referenced to the chainage line, otherwise the axis station
        /// ASTCalc reported in tr.Station.
        /// </summary>
        private bool TryGetDhForVerticalCircleRounding(double internalChainage, TrafoResult tr, out double elevCircle, out double deltaElev)
        {
            elevCircle = double.NaN;
            deltaElev = double.NaN;
            if (this.VerticalCurveType != VerticalCurveType.CIRCLE || _VertCalc == null)
            {
                return false;
            }

            double hdtChainage = _Alignment.GradBezugZuKmtr ? internalChainage : tr.Station;
            return this.TryGetDhForVerticalCircleRounding(hdtChainage, tr.RefLinePoint.Elevation, out elevCircle, out deltaElev);
        }

        /// <summary>
        /// Both outputs are NaN when the calculator has no elevation at that chainage. Otherwise
        /// deltaElev is the circle elevation, ramp offset included, minus ASTCalc's reference-line
        /// elevation, and only that difference decides the returned flag.
        /// </summary>
        private bool TryGetDhForVerticalCircleRounding(double hdtChainage, double refLinePointElev, out double elevCircle, out double deltaElev)
        {
            elevCircle = _VertCalc.GetElevationForCircleVerticalCurveAndVerticalProjection(hdtChainage);
            if (double.IsNaN(elevCircle))
            {
                deltaElev = double.NaN;
                return false;
            }

            // add canted step ramp height of this position
            var xRampHeight = GetXRampHeightOffset(hdtChainage);
            elevCircle += xRampHeight;

            deltaElev = elevCircle - refLinePointElev;
            // Max 5 m delta allowed.
            return Math.Abs(deltaElev) < 5;
        }
        /// <summary>
        /// Converts hdtChainage to an axis station when the vertical alignment is referenced to the
        /// chainage line, asks the axis for its cant data there and returns the rampMovementHeight
        /// that ErmittleUe fills in. A failed call or a NaN value yields 0, so elevations are only
        /// shifted where such a value exists.
        /// </summary>
        private double GetXRampHeightOffset(double hdtChainage)
        {
            double chainageAxis;
            if (this.VertAlignRef2Chainage)
            {
                // The ramp step may only be set or measured at normal station km
                // (NO deviations, NO project km, NO beginning km or NO equalizations).
                var stMode = CTrasse.CALC_STATION_MODE.km_is_chanaige_cant;
                if (!this.IndCalcChainage)
                {
                    stMode = CTrasse.CALC_STATION_MODE.km_is_chanaige_no;
                }
                chainageAxis = CTrasse.ChanaigeStationToGeomStation(
                                  this.Axis, this.Chainage, hdtChainage, 0, stMode);
            }
            else
            {
                chainageAxis = hdtChainage;
            }

            double radius = double.NaN, length = double.NaN,
                                     rampMovementHeight = double.NaN, rampHeight = double.NaN;
            CTrasse.CALC_ISOLAGE ueIsolage = default(CTrasse.CALC_ISOLAGE);
            // Only SUCCESS is accepted; any other return code is treated as no ramp.
            if (this._Alignment.Achse.ErmittleUe(chainageAxis, ref radius, ref length,
                                               ref rampHeight, ref rampMovementHeight, ref ueIsolage) == SurvComCE.RETURNCODE.SUCCESS)
            {
                if (!double.IsNaN(rampMovementHeight))
                {
                    return rampMovementHeight;
                }
            }
            return 0;
        }


        /// <summary>
        /// berechnePunkt fills a point and a bearing in radians at the axis station; the point is
        /// discarded and the bearing is returned in gon, so π/2 rad gives 100 gon.
        /// </summary>
        public virtual double Bearing(double chainageOnAxis)
        {
            var rightPoint = new SurvComCE.CCommon.Coo3D();
            double bearing = 0;
            _Alignment.Achse.berechnePunkt(chainageOnAxis, rightPoint, ref bearing);
            return (bearing * RHO);
        }

        /// <summary>
        /// Estimates the radius by a finite difference, the bearing change over 0.0001 m of axis. A
        /// 500 m curve turns 0.0001 / 500 = 2e-7 rad over that step, and 0.0001 / 2e-7 gives 500
        /// back. The sign follows the direction of turn. Where the bearing does not change, the
        /// division gives infinity, and such values, like any beyond 10,000,000 in magnitude, are
        /// clamped to ±10,000,000.
        /// </summary>
        public double Radius(double chainageOnAxis)
        {
            var rightPoint = new SurvComCE.CCommon.Coo3D();
            var bearingCur = 0.0;
            var bearingOffs = 0.0;
            _Alignment.Achse.berechnePunkt(chainageOnAxis, rightPoint, ref bearingCur);
            _Alignment.Achse.berechnePunkt(chainageOnAxis + 0.0001, rightPoint, ref bearingOffs);
            var tmpBearing2 = bearingOffs - bearingCur;
            var radius = 0.0001 / tmpBearing2;
            if (radius < -1.0 * 10000000 || Double.IsNegativeInfinity(radius))
                radius = -1.0 * 10000000;
            else if (radius > 1.0 * 10000000 || Double.IsPositiveInfinity(radius)) //10.000 km
                radius = 1.0 * 10000000;
            return radius;
        }
        /// <summary>
        /// Asks a CBezugsschiene built on the engine which rail is the height reference at an axis
        /// station; any exception it throws is mapped to NULL.
        /// </summary>
        public ASTCalc.Direction HeightReferenceRail(double chainageOnAxis)
        {
            var bref = new ASTCalc.CBezugsschiene(_Alignment);

            try
            {
                return bref.GetHoehenBezugsschienenstrang(chainageOnAxis);
            }
            catch
            {
                return ASTCalc.Direction.NULL;
            }
        }
        /// <summary>
        /// Finds the internal-chainage range where horizontal, vertical and cant data all exist and
        /// the engine returns a cant. The three ranges are intersected first, then start and end
        /// are refined by bisection on whether Transform yields a non-NaN RefCant. Returns false
        /// and leaves the ref arguments unchanged when the ranges do not overlap or shrink to zero
        /// length.
        /// </summary>
        public bool GenerateProjectStartAndEnd(ref double startKM, ref double endKM)
        {
            double startKmHor, endKmHor, startKmVert, endKmVert, startKmCant, endKmCant;
            // A separate chainage-line file makes the horizontal range come from its K records,
            // which are already internal chainage, narrowed to the axis range converted from axis
            // stations with a 1 mm inset at each end.
            if (_Alignment.HorAlignmentKmFile != "" && _Alignment.HorAlignmentKmFile != _Alignment.HorAlignmentFile)
            {
                startKmHor = _Alignment.Kilometer.K[0].station;
                endKmHor = _Alignment.Kilometer.K[_Alignment.Kilometer.K.Count - 1].station;
                startKmVert = LocalToInternalChainage(_Alignment.Achse.K[0].station + 0.001);
                endKmVert = LocalToInternalChainage(_Alignment.Achse.K[_Alignment.Achse.K.Count - 1].station - 0.001);
                // Converted bounds may come out in descending order, so they are swapped before
                // comparing.
                if (startKmVert > endKmVert)
                {
                    double tmpKm = startKmVert;
                    startKmVert = endKmVert;
                    endKmVert = tmpKm;
                }
                // A NaN conversion leaves the chainage-line bound as it is, because comparisons
                // with NaN are false.
                if (!double.IsNaN(startKmVert) && startKmVert > startKmHor)
                    startKmHor = startKmVert;
                if (!double.IsNaN(endKmVert) && endKmVert < endKmHor)
                    endKmHor = endKmVert;
            }
            else
            {
                startKmHor = _Alignment.Achse.K[0].station;
                endKmHor = _Alignment.Achse.K[_Alignment.Achse.K.Count - 1].station;
            }
            // Vertical bounds come from the chainage line's H records when grades are referenced
            // to it, otherwise from the axis H records converted to internal chainage; both are
            // pulled 1 mm inside the ends.
            if (_Alignment.GradBezugZuKmtr)
            {
                startKmVert = _Alignment.Kilometer.H[0].station + 0.001;
                endKmVert = _Alignment.Kilometer.H[_Alignment.Kilometer.H.Count - 1].station - 0.001;
            }
            else
            {
                startKmVert = LocalToInternalChainage(_Alignment.Achse.H[0].station + 0.001);
                endKmVert = LocalToInternalChainage(_Alignment.Achse.H[_Alignment.Achse.H.Count - 1].station - 0.001);
            }
            if (startKmVert > endKmVert)
            {
                double tmp = startKmVert;
                startKmVert = endKmVert;
                endKmVert = tmp;
            }
            // A vertical range that misses the horizontal one sets both bounds to NaN, and NaN
            // then survives every later comparison; otherwise each bound moves inward, so
            // horizontal 0 to 1000 with vertical 10 to 900 gives 10 to 900.
            if (startKmVert > endKmHor)
            {
                startKmHor = double.NaN;
                endKmHor = double.NaN;
            }
            else if (startKmVert > startKmHor)
                startKmHor = startKmVert;
            if (endKmVert < startKmHor)
            {
                startKmHor = double.NaN;
                endKmHor = double.NaN;
            }
            else if (endKmVert < endKmHor)
                endKmHor = endKmVert;

            // Cant bounds use the same scheme with U records and the cant reference flag and cut
            // the range again, so cant 20 to 950 turns 10 to 900 into 20 to 900.
            if (_Alignment.UeBezugZuKmtr)
            {
                startKmCant = _Alignment.Kilometer.U[0].station + 0.001;
                endKmCant = _Alignment.Kilometer.U[_Alignment.Kilometer.U.Count - 1].station - 0.001;
            }
            else
            {
                startKmCant = LocalToInternalChainage(_Alignment.Achse.U[0].station + 0.001);
                endKmCant = LocalToInternalChainage(_Alignment.Achse.U[_Alignment.Achse.U.Count - 1].station - 0.001);
            }
            if (startKmCant > endKmCant)
            {
                double tmp = startKmCant;
                startKmCant = endKmCant;
                endKmCant = tmp;
            }
            if (startKmCant > endKmHor)
            {
                startKmHor = double.NaN;
                endKmHor = double.NaN;
            }
            else if (startKmCant > startKmHor)
                startKmHor = startKmCant;
            if (endKmCant < startKmHor)
            {
                startKmHor = double.NaN;
                endKmHor = double.NaN;
            }
            else if (endKmCant < endKmHor)
                endKmHor = endKmCant;

            double length = endKmHor - startKmHor;
            // A zero-length or NaN range means no common stretch exists.
            if (DoubleValue.IsEqual(length, 0) || double.IsNaN(startKmHor) || double.IsNaN(endKmHor))
            {
                return false;
            }
            // First probe: from the start, km steps by half the length, so the midpoint and then
            // the end are tried. startMiddle keeps the first one where Transform, called with
            // refGauge 1.435 and incBase 1.500, returns a cant; an exception counts as no cant.
            double startMiddle = double.NaN;
            double km = startKmHor;
            while (km <= endKmHor)
            {
                km += length / 2;
                try
                {
                    if (!double.IsNaN(_Alignment.Transform(km, 1.435, 1.500).RefCant))
                    {
                        startMiddle = km;
                        break;
                    }
                }
                catch
                {
                }
            }
            // find point with Cant != NaN
            km = startMiddle;
            // Bisection toward the start: the step starts at half the length and is halved before
            // each move; a point with a cant moves km back and one without moves it forward. With
            // length 100 and a midpoint of 50 that has cant everywhere, km goes 50, 25, 12.5 and
            // onward until the step is no more than 0.0001, or until km equals startKmHor exactly,
            // which sets the step to zero.
            double con = length / 2;
            while (con > 0.0001)
            {
                try
                {
                    con /= 2;
                    if (!double.IsNaN(_Alignment.Transform(km, 1.435, 1.500).RefCant))
                    {
                        if (DoubleValue.IsEqual(km, startKmHor))
                        {
                            con = 0;
                        }
                        km -= con;
                    }
                    else
                    {
                        km += con;
                    }
                }
                catch
                {
                    km += con;
                }
            }
            // The final point is kept if it has a cant; otherwise it is moved forward by 0.0002,
            // which is more than the last step size.
            try
            {
                if (!double.IsNaN(_Alignment.Transform(km, 1.435, 1.500).RefCant))
                {
                    startKmHor = km;
                }
                else
                {
                    startKmHor = km + 0.0002;
                }
            }
            catch
            {
                startKmHor = km + 0.0002;
            }
            // The end search mirrors the start search, moving forward while a cant exists and back
            // when it does not; it begins at the refined start plus the original length, so a
            // start that moved by d shifts this first probe by d as well.
            km = startKmHor + length;
            con = length / 2;
            while (con > 0.0001)
            {
                try
                {
                    con /= 2;
                    if (!double.IsNaN(_Alignment.Transform(km, 1.435, 1.500).RefCant))
                    {
                        if (DoubleValue.IsEqual(km, endKmHor))
                        {
                            con = 0;
                        }
                        km += con;
                    }
                    else
                    {
                        km -= con;
                    }
                }
                catch
                {
                    km -= con;
                }
            }
            // Same final check as for the start, stepping 0.0002 back instead.
            try
            {
                if (!double.IsNaN(_Alignment.Transform(km, 1.435, 1.500).RefCant))
                {
                    endKmHor = km;
                }
                else
                {
                    endKmHor = km - 0.0002;
                }
            }
            catch
            {
                endKmHor = km - 0.0002;
            }

            // double.Equals treats NaN as equal to NaN, so this catches a NaN that came from the
            // probes above.
            if (startKmHor.Equals(Double.NaN) || endKmHor.Equals(Double.NaN))
            {
                return false;
            }
            startKM = startKmHor;
            endKM = endKmHor;
            return true;
        }
        /// <summary>
        /// Adds the delta of the jump segment the chainage lies in: with jumps at internal 1000
        /// (delta 50) and 2000 (delta 80), 900 stays 900, 1500 becomes 1550 and 2500 becomes 2580.
        /// </summary>
        public double InternalToGlobalChainage(double internalChainage)
        {
            return internalChainage + getDeltaChainage(internalChainage);
        }
        /// <summary>
        /// Segments are closed on their upper end, so a chainage equal to a jump's internal
        /// chainage still gets the previous segment's delta: in the example, 1000 maps to 1000 and
        /// 2000 to 2050. The linear scan relies on the list being in ascending internal-chainage
        /// order.
        /// </summary>
        private double getDeltaChainage(double internalChainage)
        {
            double delta = 0;
            if (_SeqList.Count == 0)
            {
                delta = 0;
            }
            else if (internalChainage < _SeqList[0].InternalChainage)
            {
                delta = 0;
            }
            else if (internalChainage > _SeqList[_SeqList.Count - 1].InternalChainage)
            {
                delta = _SeqList[_SeqList.Count - 1].Delta;
            }
            else
            {
                for (int n = 0; n < _SeqList.Count - 1; n++)
                {
                    if (internalChainage > _SeqList[n].InternalChainage && internalChainage <= _SeqList[n + 1].InternalChainage)
                    {
                        delta = _SeqList[n].Delta;
                        break;
                    }
                }
            }
            return delta;
        }
        /// <summary>
        /// lower picks the solution before the jump, otherwise the one after; the two differ only
        /// where jumps overlap, and both are NaN inside a gap.
        /// </summary>
        public double GlobalToInternalChainage(double globalChainage, bool lower)
        {
            double[] internalChainages = GlobalToInternalChainage(globalChainage);
            if (lower)
            {
                return internalChainages[0];
            }
            return internalChainages[1];
        }
        /// <summary>
        /// Written by every GlobalToInternalChainage call and read through SolutionIsSingular, so
        /// the property describes only the most recent conversion made on this instance.
        /// </summary>
        protected bool _SingleSolution = true;
        /// <summary>
        /// Walks the jumps in order and stops at the first one that decides the answer. A forward
        /// jump (StartChainage &lt; EndChainage) leaves a gap, and global chainages strictly inside
        /// it have no internal position, so they give NaN. A chainage at or before a jump's start
        /// subtracts the previous jump's delta, and one past the last jump subtracts the last
        /// delta.
        /// </summary>
        public double[] GlobalToInternalChainage(double globalChainage)
        {
            _SingleSolution = false;
            double[] solution = new double[] { double.NaN, double.NaN };
            if (_SeqList.Count == 0)
            {
                solution[0] = globalChainage;
                solution[1] = globalChainage;
            }
            for (int n = 0; n < _SeqList.Count; n++)
            {
                if (_SeqList[n].StartChainage < _SeqList[n].EndChainage)
                {
                    if (globalChainage > _SeqList[n].StartChainage && globalChainage < _SeqList[n].EndChainage)
                    {
                        solution[0] = double.NaN;
                        solution[1] = double.NaN;
                        break;
                    }
                    else if (globalChainage <= _SeqList[n].StartChainage)
                    {
                        if (n == 0)
                        {
                            solution[0] = globalChainage;
                            solution[1] = globalChainage;
                            break;
                        }
                        else
                        {
                            solution[0] = globalChainage - _SeqList[n - 1].Delta;
                            solution[1] = globalChainage - _SeqList[n - 1].Delta;
                            break;
                        }
                    }
                    else if (n == _SeqList.Count - 1)
                    {
                        solution[0] = globalChainage - _SeqList[n].Delta;
                        solution[1] = globalChainage - _SeqList[n].Delta;
                        break;
                    }
                }
                else
                {
                    // A backward jump makes the span between EndChainage and StartChainage occur
                    // twice: for a jump at internal 1000 from 1000 back to 950, global 980 gives
                    // 1000 + (980 − 1000) = 980 before the jump and 1000 + (980 − 950) = 1030
                    // after it.
                    if (globalChainage > _SeqList[n].EndChainage && globalChainage < _SeqList[n].StartChainage)
                    {
                        solution[0] = _SeqList[n].InternalChainage + (globalChainage - _SeqList[n].StartChainage);
                        solution[1] = _SeqList[n].InternalChainage + (globalChainage - _SeqList[n].EndChainage);
                        break;
                    }
                    else if (globalChainage <= _SeqList[n].StartChainage)
                    {
                        if (n == 0)
                        {
                            solution[0] = globalChainage;
                            solution[1] = globalChainage;
                            break;
                        }
                        else
                        {
                            solution[0] = globalChainage - _SeqList[n - 1].Delta;
                            solution[1] = globalChainage - _SeqList[n - 1].Delta;
                            break;
                        }
                    }
                    else if (n == _SeqList.Count - 1)
                    {
                        solution[0] = globalChainage - _SeqList[n].Delta;
                        solution[1] = globalChainage - _SeqList[n].Delta;
                        break;
                    }
                }
            }
            // NaN results and two equal results both count as single, so SolutionIsSingular is
            // false only when two distinct positions were found.
            if (double.IsNaN(solution[0]) || double.IsNaN(solution[1]))
            {
                _SingleSolution = true;
            }
            else if (DoubleValue.IsEqual(solution[0], solution[1]))
            {
                _SingleSolution = true;
            }
            return solution;
        }
        public bool SolutionIsSingular
        {
            get { return _SingleSolution; }
        }
        /// <summary>
        /// Converts through the engine's axis and chainage line; bool.GetHashCode gives 1 for true
        /// and 0 for false, so IndBerKmtr picks the CALC_STATION_MODE with that underlying value.
        /// </summary>
        public double InternalToLocalChainage(double internalChainage)
        {
            return CTrasse.ChanaigeStationToGeomStation(_Alignment.Achse, _Alignment.Kilometer, internalChainage, 0, (CTrasse.CALC_STATION_MODE)_Alignment.IndBerKmtr.GetHashCode());
        }
        /// <summary>
        /// Only a separate chainage-line file needs conversion; otherwise axis station and internal
        /// chainage are the same number. Without an axis or chainage line the result is NaN, which
        /// updateMainPointList and GenerateProjectStartAndEnd check for.
        /// </summary>
        public double LocalToInternalChainage(double localStation)
        {
            if (_Alignment.HorAlignmentKmFile != "" && _Alignment.HorAlignmentKmFile != _Alignment.HorAlignmentFile)
            {
                SurvComCE.CCommon.Coo3D point = new SurvComCE.CCommon.Coo3D();
                if (_Alignment.Achse != null && _Alignment.Kilometer != null)
                {
                    return CTrasse.GeomStationToChanaigeStation(_Alignment.Achse, _Alignment.Kilometer, localStation, point, (CTrasse.CALC_STATION_MODE)_Alignment.IndBerKmtr.GetHashCode());
                }
                else
                {
                    return double.NaN;
                }
            }
            return localStation;
        }
        /// <summary>
        /// Horizontal queries search the locally built list instead of the engine. Among main
        /// points within range, the nearest wins, and the scan stops as soon as the distance stops
        /// shrinking, which needs the list sorted by station; of two equally near points the first
        /// is kept. When none is within range, a freshly constructed ELEMENT_HPTPKT is returned.
        /// Other alignment types go to the engine.
        /// </summary>
        public CTrasse.ELEMENT_HPTPKT MainPointInformation(CGedoCalc.ALIGNMENT_TYPE alignmentType, double internalChainage, double range)
        {
            if (alignmentType == CGedoCalc.ALIGNMENT_TYPE.HORIZONTAL_ALIGNMENT)
            {
                CTrasse.ELEMENT_HPTPKT mainPoint = new SurvComCE.Berechnung.CTrasse.ELEMENT_HPTPKT();
                double diff = double.MaxValue;
                foreach (CTrasse.ELEMENT_HPTPKT elem in _HorMainPointList)
                {
                    double delta = Math.Abs(elem.station - internalChainage);

                    if (delta <= range)
                    {
                        if (delta >= diff)
                        {
                            break;
                        }
                        else
                        {
                            mainPoint = elem;
                            diff = delta;
                        }
                    }
                }
                return mainPoint;

            }
            else
            {
                return _Alignment.MainPointInformation(alignmentType, internalChainage, range);
            }
        }
        /// <summary>
        /// The horizontal list is returned by reference, so a caller that changes it also changes
        /// what MainPointInformation sees.
        /// </summary>
        public MainPointList GetMainPoints(CGedoCalc.ALIGNMENT_TYPE alignmentType)
        {
            if (alignmentType == CGedoCalc.ALIGNMENT_TYPE.HORIZONTAL_ALIGNMENT)
            {
                return _HorMainPointList;
            }
            else
            {
                return _Alignment.GetMainPoints(alignmentType);
            }
        }
        public SurvComCE.Berechnung.CTrasse Chainage
        {
            get { return _Alignment.Kilometer; }
        }
        public SurvComCE.Berechnung.CTrasse Axis
        {
            get { return _Alignment.Achse; }
        }
        /// <summary>
        /// Asks ErmittleUe on the chainage line when cant is referenced to it, otherwise on the
        /// axis, and it fills its ref arguments. For LEFT the method returns what ends up in the
        /// length argument, and for any other direction what ends up in the radius argument; the
        /// return code is not checked.
        /// </summary>
        public virtual double GetCant(double chainageOnAxis, ASTCalc.Direction direction)
        {
            double radius = 0, length = 0, rampHeight = 0, rampMovementHeight = 0;
            CTrasse.CALC_ISOLAGE ueIsolage = CTrasse.CALC_ISOLAGE.U_INVALID;

            if (_Alignment.UeBezugZuKmtr)
            {
                _Alignment.Kilometer.ErmittleUe(chainageOnAxis, ref radius, ref length, ref rampHeight, ref rampMovementHeight, ref ueIsolage);
            }
            else
            {
                _Alignment.Achse.ErmittleUe(chainageOnAxis, ref radius, ref length, ref rampHeight, ref rampMovementHeight, ref ueIsolage);
            }

            if (direction == ASTCalc.Direction.LEFT)
            {
                return length;
            }
            else
            {
                return radius;
            }
        }
        #endregion
        #region private methods
        #region File I/O
        /// <summary>
        /// Reads the chainage-line file, in which every line must have eight space-separated fields
        /// or a FormatException names the line. Zero-length LINE elements are dropped, the extents
        /// are recorded, every EQULITYLONG record becomes a station-equation entry, and the
        /// remaining elements are written to fName + ".tmp" with stations shifted back by the
        /// running delta. Only IOException is swallowed, and a file that does not exist changes
        /// nothing.
        /// </summary>
        private void readKM(String fName)
        {
            if (File.Exists(fName))
            {
                try
                {
                    List<String> content = new List<string>();
                    StreamReader sr = new StreamReader(new FileStream(fName, FileMode.Open, FileAccess.Read));
                    String line = "";
                    while ((line = sr.ReadLine()) != null)
                    {
                        content.Add(line);
                    }
                    sr.Close();
                    _SeqList = new StationEquationList();
                    List<HorAlignment> elemList = new List<HorAlignment>();
                    for (int i = 0; i < content.Count; i++)
                    {
                        String[] token = Format.tokenize(content[i].ToString(), " ");
                        if (token.Length != 8)
                        {
                            throw new FormatException("File has wrong format in line" + (i + 1) + ".");
                        }
                        HorAlignment elem = new HorAlignment();
                        elem.Station = Format.ToDouble(token[0]);
                        elem.East = Format.ToDouble(token[1]);
                        elem.North = Format.ToDouble(token[2]);
                        // File bearings are in gon; they are held in radians and converted back
                        // when written.
                        elem.Bearing = Format.ToDouble(token[3]) / RHO;
                        elem.Element = (AlignmentElement)(Convert.ToInt32(token[4]));
                        // Equation records carry a value in the length column, stored as
                        // Parameter, and get zero length so they add nothing to the extents.
                        if (elem.Element == AlignmentElement.EQULITYSHORT || elem.Element == AlignmentElement.EQULITYLONG)
                        {
                            elem.Parameter = Format.ToDouble(token[5]);
                            elem.Length = 0;
                        }
                        else
                        {
                            elem.Length = Format.ToDouble(token[5]);
                        }
                        elem.StartRadius = Format.ToDouble(token[6]);
                        elem.Endradius = Format.ToDouble(token[7]);
                        // An EQULITYLONG station is replaced by the end of the element before it,
                        // its station plus length, so the jump starts exactly where that element
                        // stops.
                        if (elem.Element == AlignmentElement.EQULITYLONG && elemList.Count > 0)
                        {
                            double startStation = elemList[elemList.Count - 1].Station + elemList[elemList.Count - 1].Length;
                            elem.Station = startStation;
                        }
                        if (elem.Element != AlignmentElement.LINE || !DoubleValue.IsEqual(elem.Length, 0))
                        {
                            elemList.Add(elem);
                        }
                    }
                    if (elemList.Count > 0)
                    {
                        _KmStart = elemList[0].Station;
                        _KmEnd = elemList[elemList.Count - 1].Station + elemList[elemList.Count - 1].Length;
                    }

                    // Each EQULITYLONG becomes an entry built from its station, the next element's
                    // station when one follows, and the delta so far, and the entry's Delta
                    // becomes the new running delta. The record is removed, and cnt and n are
                    // stepped back so the loop neither skips the following element nor runs past
                    // the shortened list. Every other element is moved back by the current delta.
                    double delta = 0;
                    int cnt = elemList.Count;
                    for (int n = 0; n < cnt; n++)
                    {
                        var elem = elemList[n];
                        if (elem.Element == AlignmentElement.EQULITYLONG)
                        {
                            if (elemList.Count > n + 1)
                            {
                                elem.Parameter = elemList[n + 1].Station;
                            }
                            StationEquationElem seqElem = new StationEquationElem(elem.Station, elem.Parameter, delta);
                            _SeqList.Add(seqElem);
                            delta = seqElem.Delta;
                            elemList.RemoveAt(n);
                            cnt -= 1;
                            n -= 1;
                        }
                        else
                        {
                            elem.Station -= delta;
                        }
                    }
                    // The copy is only written when jumps exist, and it starts with a line
                    // formatted from a fresh HorAlignment before the elements.
                    if (_SeqList.Count > 0)
                    {
                        StreamWriter writer = new StreamWriter(new FileStream(fName + ".tmp", FileMode.Create, FileAccess.Write));
                        writer.WriteLine(toString(new HorAlignment()));
                        foreach (var m in elemList)
                        {
                            writer.WriteLine(toString(m));
                        }
                        writer.Close();
                    }
                }
                catch (IOException)
                {
                }
            }
        }
        /// <summary>
        /// Formats one record in the eight-column order readKM parses, converting the bearing back
        /// to gon and writing the element as its numeric code through GetHashCode. Equation records
        /// write Parameter and the others Length in the sixth column, and null or TEXT records
        /// become a line of zeros. Commas are replaced by dots so a comma decimal separator from
        /// the current culture never reaches the file.
        /// </summary>
        private string toString(HorAlignment haElem)
        {
            if (haElem == null || haElem.Element == AlignmentElement.TEXT)
            {
                return (Format.lockRight(0.0, 6, 13) + " " +
                    Format.lockRight(0.0, 6, 14) + " " +
                    Format.lockRight(0.0, 6, 14) + " " +
                    Format.lockRight(0.0, 8, 13) + " " +
                    Format.lockRight(0, 2) + " " +
                    Format.lockRight(0.0, 6, 12) + " " +
                    Format.lockRight(0.0, 4, 11) + " " +
                    Format.lockRight(0.0, 4, 11)).Replace(",", ".");
            }
            else if (haElem.Element == AlignmentElement.EQULITYSHORT || haElem.Element == AlignmentElement.EQULITYLONG)
            {
                return (Format.lockRight(haElem.Station, 6, 13) + " " +
                    Format.lockRight(haElem.East, 6, 14) + " " +
                    Format.lockRight(haElem.North, 6, 14) + " " +
                    Format.lockRight(haElem.Bearing * RHO, 8, 13) + " " +
                    Format.lockRight(haElem.Element.GetHashCode(), 2) + " " +
                    Format.lockRight(haElem.Parameter, 6, 12) + " " +
                    Format.lockRight(haElem.StartRadius, 4, 11) + " " +
                    Format.lockRight(haElem.Endradius, 4, 11)).Replace(",", ".");
            }
            else
            {
                return (Format.lockRight(haElem.Station, 6, 13) + " " +
                    Format.lockRight(haElem.East, 6, 14) + " " +
                    Format.lockRight(haElem.North, 6, 14) + " " +
                    Format.lockRight(haElem.Bearing * RHO, 8, 13) + " " +
                    Format.lockRight(haElem.Element.GetHashCode(), 2) + " " +
                    Format.lockRight(haElem.Length, 6, 12) + " " +
                    Format.lockRight(haElem.StartRadius, 4, 11) + " " +
                    Format.lockRight(haElem.Endradius, 4, 11)).Replace(",", ".");
            }
        }
        /// <summary>
        /// Reads the horizontal file in the same eight-field format and throws a GedoException on
        /// EQULITYLONG, since jumps are only taken from the chainage-line file. It drops
        /// zero-length LINEs, records the axis extents and adds main points to _HorMainPointList in
        /// axis stations. Only IOException is swallowed.
        /// </summary>
        private void readHA(String fName)
        {
            if (File.Exists(fName))
            {
                try
                {
                    List<String> content = new List<string>();
                    StreamReader sr = new StreamReader(new FileStream(fName, FileMode.Open, FileAccess.Read));
                    String line = "";
                    while ((line = sr.ReadLine()) != null)
                    {
                        content.Add(line);
                    }
                    sr.Close();
                    List<HorAlignment> elemList = new List<HorAlignment>();
                    for (int i = 0; i < content.Count; i++)
                    {
                        String[] token = Format.tokenize(content[i].ToString(), " ");
                        if (token.Length != 8)
                        {
                            throw new FormatException("File has wrong format in line" + (i + 1) + ".");
                        }
                        HorAlignment elem = new HorAlignment();
                        elem.Station = Format.ToDouble(token[0]);
                        elem.East = Format.ToDouble(token[1]);
                        elem.North = Format.ToDouble(token[2]);
                        elem.Bearing = Format.ToDouble(token[3]) / RHO;
                        elem.Element = (AlignmentElement)(Convert.ToInt32(token[4]));
                        if (elem.Element == AlignmentElement.EQULITYLONG)
                        {
                            throw new GedoException("-1", "File contains station equations. This element type is not supported.");
                        }
                        else if (elem.Element == AlignmentElement.EQULITYSHORT)
                        {
                            elem.Parameter = Format.ToDouble(token[5]);
                            elem.Length = 0;
                        }
                        else
                        {
                            elem.Length = Format.ToDouble(token[5]);
                        }
                        elem.StartRadius = Format.ToDouble(token[6]);
                        elem.Endradius = Format.ToDouble(token[7]);
                        if (elem.Element != AlignmentElement.LINE || !DoubleValue.IsEqual(elem.Length, 0))
                        {
                            elemList.Add(elem);
                        }
                    }
                    if (elemList.Count > 0)
                    {
                        // _AxisEnd is the last element's station plus its length, the station
                        // where the geometry ends.
                        _AxisStart = elemList[0].Station;
                        _AxisEnd = elemList[elemList.Count - 1].Station + elemList[elemList.Count - 1].Length;

                        // Main points come from element transitions, each at the element's start
                        // station: LINE after LINE and every EQULITYSHORT mark PKT_ALIGNEDDEVICE,
                        // LINE after CIRCLE marks ANFANG_GERADE, CIRCLE after LINE marks
                        // BEGINN_BOGEN and CIRCLE after CIRCLE marks ENDE_BOGEN. A first element
                        // adds nothing unless it is EQULITYSHORT or a transition element.
                        for (int i = 0; i < elemList.Count; i++)
                        {
                            var elem = elemList[i];
                            if (elem.Element == AlignmentElement.LINE)
                            {
                                if (i > 0)
                                {
                                    if (elemList[i - 1].Element == AlignmentElement.LINE)
                                    {
                                        CTrasse.ELEMENT_HPTPKT newPoint = new CTrasse.ELEMENT_HPTPKT();
                                        newPoint.typ = CTrasse.HAUPTPKTBEZ.PKT_ALIGNEDDEVICE;
                                        newPoint.station = elem.Station;
                                        _HorMainPointList.Add(newPoint);
                                    }
                                    else if (elemList[i - 1].Element == AlignmentElement.CIRCLE)
                                    {
                                        CTrasse.ELEMENT_HPTPKT newPoint = new CTrasse.ELEMENT_HPTPKT();
                                        newPoint.typ = CTrasse.HAUPTPKTBEZ.ANFANG_GERADE;
                                        newPoint.station = elem.Station;
                                        _HorMainPointList.Add(newPoint);
                                    }
                                }
                            }
                            else if (elem.Element == AlignmentElement.EQULITYSHORT)
                            {
                                CTrasse.ELEMENT_HPTPKT newPoint = new CTrasse.ELEMENT_HPTPKT();
                                newPoint.typ = CTrasse.HAUPTPKTBEZ.PKT_ALIGNEDDEVICE;
                                newPoint.station = elem.Station;
                                _HorMainPointList.Add(newPoint);
                            }
                            else if (elem.Element == AlignmentElement.CIRCLE)
                            {
                                if (i > 0)
                                {
                                    if (elemList[i - 1].Element == AlignmentElement.LINE)
                                    {
                                        CTrasse.ELEMENT_HPTPKT newPoint = new CTrasse.ELEMENT_HPTPKT();
                                        newPoint.typ = CTrasse.HAUPTPKTBEZ.BEGINN_BOGEN;
                                        newPoint.station = elem.Station;
                                        _HorMainPointList.Add(newPoint);
                                    }
                                    else if (elemList[i - 1].Element == AlignmentElement.CIRCLE)
                                    {
                                        CTrasse.ELEMENT_HPTPKT newPoint = new CTrasse.ELEMENT_HPTPKT();
                                        newPoint.typ = CTrasse.HAUPTPKTBEZ.ENDE_BOGEN;
                                        newPoint.station = elem.Station;
                                        _HorMainPointList.Add(newPoint);
                                    }
                                }
                            }
                            else if (elem.Element != AlignmentElement.TEXT && elem.Element != AlignmentElement.EQUITYGAP)
                            {
                                CTrasse.HAUPTPKTBEZ pkt1, pkt2;
                                switch (elem.Element)
                                {
                                    case AlignmentElement.CLOTHOIDS:
                                        pkt1 = CTrasse.HAUPTPKTBEZ.BEGINN_KLOTHOIDE;
                                        pkt2 = CTrasse.HAUPTPKTBEZ.ENDE_KLOTHOIDE;
                                        break;
                                    case AlignmentElement.CLOTHOIDS2:
                                        pkt1 = CTrasse.HAUPTPKTBEZ.BEGINN_KLOTHOIDE2;
                                        pkt2 = CTrasse.HAUPTPKTBEZ.ENDE_KLOTHOIDE2;
                                        break;
                                    case AlignmentElement.KUBGRAD1:
                                        pkt1 = CTrasse.HAUPTPKTBEZ.BEGINN_KUBGRAD1;
                                        pkt2 = CTrasse.HAUPTPKTBEZ.ENDE_KUBGRAD1;
                                        break;
                                    case AlignmentElement.KUBGRAD2:
                                        pkt1 = CTrasse.HAUPTPKTBEZ.BEGINN_KUBGRAD2;
                                        pkt2 = CTrasse.HAUPTPKTBEZ.ENDE_KUBGRAD2;
                                        break;
                                    case AlignmentElement.KUBGRAD3:
                                        pkt1 = CTrasse.HAUPTPKTBEZ.BEGINN_KUBGRAD3;
                                        pkt2 = CTrasse.HAUPTPKTBEZ.ENDE_KUBGRAD3;
                                        break;
                                    case AlignmentElement.KUBGRAD4:
                                        pkt1 = CTrasse.HAUPTPKTBEZ.BEGINN_KUBGRAD4;
                                        pkt2 = CTrasse.HAUPTPKTBEZ.ENDE_KUBGRAD4;
                                        break;
                                    case AlignmentElement.KUBGRAD5:
                                        pkt1 = CTrasse.HAUPTPKTBEZ.BEGINN_KUBGRAD5;
                                        pkt2 = CTrasse.HAUPTPKTBEZ.ENDE_KUBGRAD5;
                                        break;
                                    default:
                                        pkt1 = CTrasse.HAUPTPKTBEZ.BEGINN_KREISBOGEN;
                                        pkt2 = CTrasse.HAUPTPKTBEZ.ENDE_KREISBOGEN;
                                        break;
                                }
                                // With both radii non-zero, a radius that grows in magnitude puts
                                // the end-type point at the start and the begin-type point at the
                                // end, so 300 to 600 gives ENDE at the start, while a shrinking
                                // radius puts the begin-type point first.
                                if (Math.Abs(elem.StartRadius) > 0.0001 && Math.Abs(elem.Endradius) > 0.0001)
                                {
                                    if (Math.Abs(elem.StartRadius) < Math.Abs(elem.Endradius))
                                    {
                                        CTrasse.ELEMENT_HPTPKT newPoint1 = new CTrasse.ELEMENT_HPTPKT();
                                        newPoint1.typ = pkt2;
                                        newPoint1.station = elem.Station;
                                        _HorMainPointList.Add(newPoint1);
                                        CTrasse.ELEMENT_HPTPKT newPoint2 = new CTrasse.ELEMENT_HPTPKT();
                                        newPoint2.typ = pkt1;
                                        newPoint2.station = elem.Station + elem.Length;
                                        _HorMainPointList.Add(newPoint2);
                                    }
                                    else if (Math.Abs(elem.StartRadius) > Math.Abs(elem.Endradius))
                                    {
                                        CTrasse.ELEMENT_HPTPKT newPoint1 = new CTrasse.ELEMENT_HPTPKT();
                                        newPoint1.typ = pkt1;
                                        newPoint1.station = elem.Station;
                                        _HorMainPointList.Add(newPoint1);
                                        CTrasse.ELEMENT_HPTPKT newPoint2 = new CTrasse.ELEMENT_HPTPKT();
                                        newPoint2.typ = pkt2;
                                        newPoint2.station = elem.Station + elem.Length;
                                        _HorMainPointList.Add(newPoint2);
                                    }
                                }
                                else
                                {
                                    // When either radius is at most 0.0001 in magnitude the order
                                    // is reversed, so start 0 and end 500 put the begin-type point
                                    // at the start; equal magnitudes add no points in either
                                    // branch.
                                    if (Math.Abs(elem.StartRadius) < Math.Abs(elem.Endradius))
                                    {
                                        CTrasse.ELEMENT_HPTPKT newPoint1 = new CTrasse.ELEMENT_HPTPKT();
                                        newPoint1.typ = pkt1;
                                        newPoint1.station = elem.Station;
                                        _HorMainPointList.Add(newPoint1);
                                        CTrasse.ELEMENT_HPTPKT newPoint2 = new CTrasse.ELEMENT_HPTPKT();
                                        newPoint2.typ = pkt2;
                                        newPoint2.station = elem.Station + elem.Length;
                                        _HorMainPointList.Add(newPoint2);
                                    }
                                    else if (Math.Abs(elem.StartRadius) > Math.Abs(elem.Endradius))
                                    {
                                        CTrasse.ELEMENT_HPTPKT newPoint1 = new CTrasse.ELEMENT_HPTPKT();
                                        newPoint1.typ = pkt2;
                                        newPoint1.station = elem.Station;
                                        _HorMainPointList.Add(newPoint1);
                                        CTrasse.ELEMENT_HPTPKT newPoint2 = new CTrasse.ELEMENT_HPTPKT();
                                        newPoint2.typ = pkt1;
                                        newPoint2.station = elem.Station + elem.Length;
                                        _HorMainPointList.Add(newPoint2);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }
        /// <summary>
        /// Rewrites the vertical file with its stations moved onto the jump-free chainage line. It
        /// needs readKM to have run, because NaN extents make it throw a GedoException, and it
        /// keeps only three-field lines. GedoExceptions propagate out of the constructor; only
        /// IOException is swallowed.
        /// </summary>
        private void readVA(String fName)
        {
            if (File.Exists(fName))
            {
                try
                {
                    if (double.IsNaN(_KmStart) || double.IsNaN(_KmEnd))
                    {
                        throw new GedoException("-2", "Chainage line is empty.");
                    }
                    List<String> content = new List<string>();
                    StreamReader sr = new StreamReader(new FileStream(fName, FileMode.Open, FileAccess.Read));
                    String line = "";
                    while ((line = sr.ReadLine()) != null)
                    {
                        content.Add(line);
                    }
                    sr.Close();
                    List<VertAlignment> elemList = new List<VertAlignment>();
                    for (int i = 0; i < content.Count; i++)
                    {
                        String[] token = Format.tokenize(content[i].ToString(), " ");
                        if (token.Length == 3)
                        {
                            VertAlignment elem = new VertAlignment();
                            elem.Station = Format.ToDouble(token[0]);
                            elem.Height = Format.ToDouble(token[1]);
                            elem.Radius = Format.ToDouble(token[2]);
                            elemList.Add(elem);
                        }
                    }
                    double start = double.NaN, end = double.NaN;
                    if (elemList.Count > 0)
                    {
                        start = elemList[0].Station;
                        end = elemList[elemList.Count - 1].Station;
                    }
                    else
                    {
                        throw new GedoException("-4", "Vertical alignment is empty.");
                    }
                    int count = 0;
                    foreach (var sElem in _SeqList)
                    {
                        // Only jumps inside the file's range, with 1 mm slack, must be matched.
                        // Each one needs two consecutive records at its start and end stations
                        // with equal Height and Radius, or a GedoException is thrown.
                        if (sElem.StartChainage >= start - 0.001 && sElem.EndChainage <= end + 0.001)
                        {
                            bool found = false;
                            for (int n = 1; n < elemList.Count; n++)
                            {
                                if (isEqual(sElem.StartChainage, elemList[n - 1].Station) && isEqual(sElem.EndChainage, elemList[n].Station) &&
                                    isEqual(elemList[n - 1].Height, elemList[n].Height) && isEqual(elemList[n - 1].Radius, elemList[n].Radius))
                                {
                                    found = true;
                                    count++;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                throw new GedoException("-5", "Station equation mismatch in vertical alignment.");
                            }
                        }
                    }
                    double delta = 0;
                    // Jumps ending at or before the first record have already moved it, so the
                    // shift starts at the running Delta of the last of them.
                    foreach (var sElem in _SeqList)
                    {
                        if (sElem.StartChainage < start - 0.001 && sElem.EndChainage < start + 0.001)
                        {
                            delta = sElem.Delta;
                        }
                    }
                    StreamWriter writer = new StreamWriter(new FileStream(fName + ".tmp", FileMode.Create, FileAccess.Write));
                    // count tallies the matched jump pairs; the header is the record count minus
                    // one, minus one per pair, so two records without jumps give the same "1" that
                    // writeDefaultVA writes.
                    writer.WriteLine(elemList.Count - 1 - count);
                    // A record at a jump's end station sets delta to that jump's Delta, which then
                    // shifts it and every later record. A shifted station equal to the last
                    // written one is skipped, which is how a jump's start and end pair becomes one
                    // record. Without matched pairs the records are only shifted by the jumps
                    // before the file.
                    if (count > 0)
                    {
                        double lastSta = double.NaN;
                        foreach (VertAlignment velem in elemList)
                        {
                            foreach (var sElem in _SeqList)
                            {
                                if (isEqual(velem.Station, sElem.EndChainage))
                                {
                                    delta = sElem.Delta;
                                }
                            }
                            velem.Station -= delta;
                            if (double.IsNaN(lastSta) || !isEqual(velem.Station, lastSta))
                            {
                                writer.WriteLine(toString(velem));
                                lastSta = velem.Station;
                            }
                        }
                    }
                    else
                    {

                        foreach (var velem in elemList)
                        {
                            velem.Station -= delta;
                            writer.WriteLine(toString(velem));
                        }
                    }
                    writer.Close();
                }
                catch (IOException)
                {
                }
            }
        }
        /// <summary>
        /// Writes a minimal vertical file, header "1" and two records at _AxisStart and _AxisEnd
        /// with the fixed values 100 and 0, so the engine has vertical data over the whole axis.
        /// </summary>
        private void writeDefaultVA(String fName)
        {
            try
            {
                StreamWriter writer = new StreamWriter(new FileStream(fName, FileMode.Create, FileAccess.Write));
                writer.WriteLine("1");
                writer.WriteLine(toString(new VertAlignment(_AxisStart, 100, 0)));
                writer.WriteLine(toString(new VertAlignment(_AxisEnd, 100, 0)));
                writer.Close();
            }
            catch (IOException)
            {
            }
        }
        /// <summary>
        /// Three fields in readVA's order; null throws FormatException and commas become dots.
        /// </summary>
        private string toString(VertAlignment vaElem)
        {
            if (vaElem == null)
            {
                throw new FormatException("Invalid element type.");
            }
            return (Format.lockRight(vaElem.Station, 6, 15) + " " +
                    Format.lockRight(vaElem.Height, 6, 16) + " " +
                    Format.lockRight(vaElem.Radius, 6, 15)).Replace(",", ".");
        }
        /// <summary>
        /// Uses the same scheme as readVA for six-field cant lines, except that a jump pair only
        /// needs matching stations, no header line is written and stations are shifted whenever
        /// jumps exist.
        /// </summary>
        private void readCA(String fName)
        {
            if (File.Exists(fName))
            {
                try
                {
                    if (double.IsNaN(_KmStart) || double.IsNaN(_KmEnd))
                    {
                        throw new GedoException("-2", "Chainage line is empty.");
                    }
                    List<String> content = new List<string>();
                    StreamReader sr = new StreamReader(new FileStream(fName, FileMode.Open, FileAccess.Read));
                    String line = "";
                    while ((line = sr.ReadLine()) != null)
                    {
                        content.Add(line);
                    }
                    sr.Close();
                    List<CantAlignment> elemList = new List<CantAlignment>();
                    for (int i = 0; i < content.Count; i++)
                    {
                        String[] token = Format.tokenize(content[i].ToString(), " ");
                        if (token.Length == 6)
                        {
                            CantAlignment elem = new CantAlignment();
                            elem.Station = Format.ToDouble(token[0]);
                            elem.LateralDistanceLeft = Format.ToDouble(token[1]);
                            elem.CantLeft = Format.ToDouble(token[2]);
                            elem.LateralDistanceRight = Format.ToDouble(token[3]);
                            elem.CantRight = Format.ToDouble(token[4]);
                            elem.Element = (AlignmentElement)(Convert.ToInt32(token[5]));
                            elemList.Add(elem);
                        }
                    }
                    double start = double.NaN, end = double.NaN;
                    if (elemList.Count > 0)
                    {
                        start = elemList[0].Station;
                        end = elemList[elemList.Count - 1].Station;
                    }
                    else
                    {
                        throw new GedoException("-4", "Cant alignment is empty.");
                    }
                    foreach (var sElem in _SeqList)
                    {
                        // As in readVA, jumps outside the file's range, allowing 1 mm slack, are
                        // not checked.
                        if (sElem.StartChainage >= start - 0.001 && sElem.EndChainage <= end + 0.001)
                        {
                            bool found = false;
                            for (int n = 1; n < elemList.Count; n++)
                            {
                                if (isEqual(sElem.StartChainage, elemList[n - 1].Station) && isEqual(sElem.EndChainage, elemList[n].Station))
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                throw new GedoException("-5", "Station equation mismatch in cant alignment.");
                            }
                        }
                    }
                    double delta = 0;
                    // Jumps ending at or before the first record have already moved it, so the
                    // shift starts at the running Delta of the last of them.
                    foreach (var sElem in _SeqList)
                    {
                        if (sElem.StartChainage < start - 0.001 && sElem.EndChainage < start + 0.001)
                        {
                            delta = sElem.Delta;
                        }
                    }

                    StreamWriter writer = new StreamWriter(new FileStream(fName + ".tmp", FileMode.Create, FileAccess.Write));
                    if (_SeqList.Count > 0)
                    {
                        double lastSta = double.NaN;
                        foreach (CantAlignment celem in elemList)
                        {
                            foreach (var sElem in _SeqList)
                            {
                                if (isEqual(celem.Station, sElem.EndChainage))
                                {
                                    delta = sElem.Delta;
                                }
                            }
                            celem.Station -= delta;
                            if (double.IsNaN(lastSta) || !isEqual(celem.Station, lastSta))
                            {
                                writer.WriteLine(toString(celem));
                                lastSta = celem.Station;
                            }
                        }
                    }
                    else
                    {
                        foreach (CantAlignment celem in elemList)
                        {
                            writer.WriteLine(toString(celem));
                        }
                    }
                    writer.Close();
                }
                catch (IOException)
                {
                }
            }
        }
        /// <summary>
        /// Writes two LINE records, with no header, at the axis start and end with the fixed values
        /// shown, so the engine gets cant data over the whole axis.
        /// </summary>
        private void writeDefaultCA(String fName)
        {
            try
            {
                StreamWriter writer = new StreamWriter(new FileStream(fName, FileMode.Create, FileAccess.Write));
                writer.WriteLine(toString(new CantAlignment(_AxisStart, 0, -0.75, 0, 0.75, AlignmentElement.LINE)));
                writer.WriteLine(toString(new CantAlignment(_AxisEnd, 0, -0.75, 0, 0.75, AlignmentElement.LINE)));
                writer.Close();
            }
            catch (IOException)
            {
            }
        }
        /// <summary>
        /// Six fields in readCA's order, the element written as its numeric code through
        /// GetHashCode; null throws FormatException.
        /// </summary>
        private string toString(CantAlignment caElem)
        {
            if (caElem == null)
            {
                throw new FormatException("Invalid element type.");
            }
            return (Format.lockRight(caElem.Station, 4, 10) + " " +
                Format.lockRight(caElem.LateralDistanceLeft, 4, 7) + " " +
                Format.lockRight(caElem.CantLeft, 4, 6) + " " +
                Format.lockRight(caElem.LateralDistanceRight, 4, 7) + " " +
                Format.lockRight(caElem.CantRight, 4, 8) + " " +
                Format.lockRight(caElem.Element.GetHashCode(), 4)).Replace(",", ".");
        }
        /// <summary>
        /// Uses the same scheme as readCA for three-field gauge lines holding station, left
        /// expansion and right expansion.
        /// </summary>
        private void readGauge(String fName)
        {
            if (File.Exists(fName))
            {
                try
                {
                    if (double.IsNaN(_KmStart) || double.IsNaN(_KmEnd))
                    {
                        throw new GedoException("-2", "Chainage line is empty.");
                    }
                    List<String> content = new List<string>();
                    StreamReader sr = new StreamReader(new FileStream(fName, FileMode.Open, FileAccess.Read));
                    String line = "";
                    while ((line = sr.ReadLine()) != null)
                    {
                        content.Add(line);
                    }
                    sr.Close();
                    List<GaugeExpansion> elemList = new List<GaugeExpansion>();
                    for (int i = 0; i < content.Count; i++)
                    {
                        String[] token = Format.tokenize(content[i].ToString(), " ");
                        if (token.Length == 3)
                        {
                            GaugeExpansion elem = new GaugeExpansion();
                            elem.Station = Format.ToDouble(token[0]);
                            elem.ExpansionLeft = Format.ToDouble(token[1]);
                            elem.ExpansionRight = Format.ToDouble(token[2]);
                            elemList.Add(elem);
                        }
                    }
                    double start = double.NaN, end = double.NaN;
                    if (elemList.Count > 0)
                    {
                        start = elemList[0].Station;
                        end = elemList[elemList.Count - 1].Station;
                    }
                    else
                    {
                        throw new GedoException("-4", "Gauge alignment is empty.");
                    }
                    foreach (var sElem in _SeqList)
                    {
                        if (sElem.StartChainage >= start - 0.001 && sElem.EndChainage <= end + 0.001)
                        {
                            bool found = false;
                            for (int n = 1; n < elemList.Count; n++)
                            {
                                if (isEqual(sElem.StartChainage, elemList[n - 1].Station) && isEqual(sElem.EndChainage, elemList[n].Station))
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                throw new GedoException("-5", "Station equation mismatch in gauge alignment.");
                            }
                        }
                    }
                    double delta = 0;
                    // Jumps ending at or before the first record have already moved it, so the
                    // shift starts at the running Delta of the last of them.
                    foreach (var sElem in _SeqList)
                    {
                        if (sElem.StartChainage < start - 0.001 && sElem.EndChainage < start + 0.001)
                        {
                            delta = sElem.Delta;
                        }
                    }

                    StreamWriter writer = new StreamWriter(new FileStream(fName + ".tmp", FileMode.Create, FileAccess.Write));
                    if (_SeqList.Count > 0)
                    {
                        double lastSta = double.NaN;
                        foreach (GaugeExpansion gelem in elemList)
                        {
                            foreach (var sElem in _SeqList)
                            {
                                if (isEqual(gelem.Station, sElem.EndChainage))
                                {
                                    delta = sElem.Delta;
                                }
                            }
                            gelem.Station -= delta;
                            if (double.IsNaN(lastSta) || !isEqual(gelem.Station, lastSta))
                            {
                                writer.WriteLine(toString(gelem));
                                lastSta = gelem.Station;
                            }
                        }
                    }
                    else
                    {
                        foreach (GaugeExpansion gelem in elemList)
                        {
                            writer.WriteLine(toString(gelem));
                        }
                    }
                    writer.Close();
                }
                catch (IOException)
                {
                }
            }
        }
        /// <summary>
        /// Three fields in readGauge's order; null throws FormatException and commas become dots.
        /// </summary>
        private string toString(GaugeExpansion elem)
        {
            if (elem == null)
            {
                throw new FormatException("Invalid element type.");
            }
            return (Format.lockRight(elem.Station, 4, 12) + " " +
                Format.lockRight(elem.ExpansionLeft, 4, 7) + " " +
                Format.lockRight(elem.ExpansionRight, 4, 7)).Replace(",", ".");
        }
        #endregion
        /// <summary>
        /// Deletes the .tmp copies of the chainage-line, vertical, cant and gauge files when they
        /// exist; any exception stops the remaining deletes and returns false.
        /// </summary>
        protected bool deleteTempFiles()
        {
            try
            {
                if (File.Exists(_HorAlignmentKmFile + ".tmp"))
                {
                    File.Delete(_HorAlignmentKmFile + ".tmp");
                }
                if (File.Exists(_VertAlignmentFile + ".tmp"))
                {
                    File.Delete(_VertAlignmentFile + ".tmp");
                }
                if (File.Exists(_CantAlignmentFile + ".tmp"))
                {
                    File.Delete(_CantAlignmentFile + ".tmp");
                }
                if (File.Exists(_GaugeExtensionFile + ".tmp"))
                {
                    File.Delete(_GaugeExtensionFile + ".tmp");
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Moves the main points from axis stations to internal chainage and places an ENDE_GERADE
        /// point at every jump, retyping a PKT_ALIGNEDDEVICE point already there. Any exception
        /// empties the list, for instance when jumps exist but no main points were found and the
        /// lookup of the last point fails.
        /// </summary>
        protected void updateMainPointList()
        {
            try
            {
                // Walking backwards lets points be removed without disturbing the indices still to
                // visit, and the following point is already converted when duplicates are
                // compared.
                for (int n = _HorMainPointList.Count - 1; n >= 0; n--)
                {
                    CTrasse.ELEMENT_HPTPKT elem = _HorMainPointList[n];
                    // When the conversion gives NaN, it is retried 0.1 m ahead and shifted back,
                    // then 0.1 m behind and shifted forward, and the point is dropped if both
                    // attempts fail.
                    double newStation = LocalToInternalChainage(elem.station);
                    if (double.IsNaN(newStation))
                    {
                        newStation = LocalToInternalChainage(elem.station + 0.1) - 0.1;
                        if (double.IsNaN(newStation))
                        {
                            newStation = LocalToInternalChainage(elem.station - 0.1) + 0.1;
                        }
                    }
                    if (double.IsNaN(newStation))
                    {
                        _HorMainPointList.RemoveAt(n);
                    }
                    else
                    {
                        // Stations are rounded to 0.1 mm, and a following point of the same type
                        // at the same rounded station is removed, so two BEGINN_BOGEN points at
                        // 120.00004 and 120.00001 both become 120.0 and one is dropped.
                        elem.station = Math.Round(newStation, 4);
                        if (_HorMainPointList.Count > n + 1)
                        {
                            CTrasse.ELEMENT_HPTPKT nextElem = _HorMainPointList[n + 1];
                            if (nextElem.typ == elem.typ && DoubleValue.IsEqual(Math.Round(nextElem.station, 4), elem.station))
                            {
                                _HorMainPointList.RemoveAt(n + 1);
                            }
                        }
                    }
                }
                // Jumps are handled in ascending order, and lastEqu keeps the scan position so
                // each search starts where the previous one ended.
                int lastEqu = 0;
                foreach (StationEquationElem equelem in _SeqList)
                {
                    CTrasse.ELEMENT_HPTPKT point = new SurvComCE.Berechnung.CTrasse.ELEMENT_HPTPKT();
                    point.station = Math.Round(equelem.InternalChainage, 4);
                    point.typ = CTrasse.HAUPTPKTBEZ.ENDE_GERADE;
                    // A jump at or beyond the last point either retypes a final PKT_ALIGNEDDEVICE
                    // or is appended, and the loop then ends, so any later jumps add no points.
                    if (point.station >= _HorMainPointList[_HorMainPointList.Count - 1].station)
                    {
                        if (_HorMainPointList[_HorMainPointList.Count - 1].typ == CTrasse.HAUPTPKTBEZ.PKT_ALIGNEDDEVICE)
                        {
                            _HorMainPointList[_HorMainPointList.Count - 1].typ = point.typ;
                        }
                        else
                        {
                            _HorMainPointList.Add(point);
                        }
                        break;
                    }
                    else
                    {
                        // An equal station retypes a PKT_ALIGNEDDEVICE point or inserts the new
                        // point right after it; a station strictly between two points is inserted
                        // between them.
                        for (int n = lastEqu; n < _HorMainPointList.Count - 1; n++)
                        {
                            lastEqu = n;
                            if (DoubleValue.IsEqual(point.station, _HorMainPointList[n].station))
                            {
                                if (_HorMainPointList[n].typ == CTrasse.HAUPTPKTBEZ.PKT_ALIGNEDDEVICE)
                                {
                                    _HorMainPointList[n].typ = point.typ;
                                    break;
                                }
                                else
                                {
                                    _HorMainPointList.Insert(n + 1, point);
                                    break;
                                }
                            }
                            else if (point.station > _HorMainPointList[n].station && point.station < _HorMainPointList[n + 1].station)
                            {
                                _HorMainPointList.Insert(n + 1, point);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                _HorMainPointList = new MainPointList();
            }
        }
        #endregion
        #region public members
        #region public properties
        public string HorAlignmentFile
        {
            get { return _HorAlignmentFile; }
        }
        public string HorAlignmentKmFile
        {
            get { return _HorAlignmentKmFile; }
        }
        public string VertAlignmentFile
        {
            get { return _VertAlignmentFile; }
        }
        public string CantAlignmentFile
        {
            get { return _CantAlignmentFile; }
        }
        public string GaugeExtensionFile
        {
            get { return _GaugeExtensionFile; }
        }
        /// <summary>
        /// Written to the engine only on a change; InternalToLocalChainage, LocalToInternalChainage
        /// and GetXRampHeightOffset read the flag at call time, so changing it alters later
        /// conversions.
        /// </summary>
        public bool IndCalcChainage
        {
            get
            {
                return _Alignment.IndBerKmtr;
            }
            set
            {
                if (_Alignment.IndBerKmtr != value)
                {
                    _Alignment.IndBerKmtr = value;
                }
            }
        }
        /// <summary>
        /// Read-only here; the vertical input was prepared at construction according to this flag,
        /// and it also decides which chainage the circle curve and GenerateProjectStartAndEnd use.
        /// </summary>
        public bool VertAlignRef2Chainage
        {
            get
            {
                return _Alignment.GradBezugZuKmtr;
            }
        }
        /// <summary>
        /// Passed through to the engine's BerSenkGrad and written only when it changes.
        /// </summary>
        public bool CalcPerpendicular2VertAlign
        {
            get
            {
                return _Alignment.BerSenkGrad;
            }
            set
            {
                if (_Alignment.BerSenkGrad != value)
                {
                    _Alignment.BerSenkGrad = value;
                }
            }
        }
        /// <summary>
        /// Decides whether GetCant and GenerateProjectStartAndEnd read cant from the chainage line
        /// or from the axis.
        /// </summary>
        public bool CantRef2Chainage
        {
            get
            {
                return _Alignment.UeBezugZuKmtr;
            }
        }
        public bool CalcPerpendicular2Cant
        {
            get
            {
                return _Alignment.BerSenkZurUe;
            }
            set
            {
                if (_Alignment.BerSenkZurUe != value)
                {
                    _Alignment.BerSenkZurUe = value;
                }
            }
        }
        /// <summary>
        /// Read-only; the gauge input was prepared at construction according to this flag.
        /// </summary>
        public bool GaugeExt2Chainage
        {
            get
            {
                return _Alignment.GaugeExpanZuKmtr;
            }
        }
        /// <summary>
        /// Maps between the two Direction enums; any value other than LEFT or RIGHT becomes NULL in
        /// either direction.
        /// </summary>
        public ASTCalc.Direction DirRefRail
        {
            get
            {
                switch (_Alignment.DirRefRail)
                {
                    case SurvComCE.Berechnung.CTrasse.Direction.LEFT:
                        return ASTCalc.Direction.LEFT;
                    case SurvComCE.Berechnung.CTrasse.Direction.RIGHT:
                        return ASTCalc.Direction.RIGHT;
                    default:
                        return ASTCalc.Direction.NULL;
                }
            }
            set
            {
                switch (value)
                {
                    case ASTCalc.Direction.LEFT:
                        _Alignment.DirRefRail = SurvComCE.Berechnung.CTrasse.Direction.LEFT;
                        break;
                    case ASTCalc.Direction.RIGHT:
                        _Alignment.DirRefRail = SurvComCE.Berechnung.CTrasse.Direction.RIGHT;
                        break;
                    default:
                        _Alignment.DirRefRail = SurvComCE.Berechnung.CTrasse.Direction.NULL;
                        break;
                }
            }
        }
        /// <summary>
        /// Same mapping as DirRefRail, for the elevation reference rail.
        /// </summary>
        public ASTCalc.Direction ElevRefRail
        {
            get
            {
                switch (_Alignment.ElevRefRail)
                {
                    case SurvComCE.Berechnung.CTrasse.Direction.LEFT:
                        return ASTCalc.Direction.LEFT;
                    case SurvComCE.Berechnung.CTrasse.Direction.RIGHT:
                        return ASTCalc.Direction.RIGHT;
                    default:
                        return ASTCalc.Direction.NULL;
                }
            }
            set
            {
                switch (value)
                {
                    case ASTCalc.Direction.LEFT:
                        _Alignment.ElevRefRail = SurvComCE.Berechnung.CTrasse.Direction.LEFT;
                        break;
                    case ASTCalc.Direction.RIGHT:
                        _Alignment.ElevRefRail = SurvComCE.Berechnung.CTrasse.Direction.RIGHT;
                        break;
                    default:
                        _Alignment.ElevRefRail = SurvComCE.Berechnung.CTrasse.Direction.NULL;
                        break;
                }
            }
        }
        /// <summary>
        /// Sets the engine, axis and chainage line together; unlike the constructor, it applies the
        /// value as given, without the 1 to 2000 range check or the 0.001 change test.
        /// </summary>
        public double MaxOffsetValue
        {
            get { return _Alignment.BorderValue; }
            set
            {
                _Alignment.BorderValue = value;
                _Alignment.Achse.Bordervalue = value;
                _Alignment.Kilometer.Bordervalue = value;
            }
        }
        /// <summary>
        /// Inclusive 0.0001 tolerance for matching file stations against jump stations, so
        /// 1000.00005 equals 1000.0 but 1000.0002 does not.
        /// </summary>
        private bool isEqual(double val1, double val2)
        {
            double prec = 0.0001;
            return (Math.Abs(val1 - val2) <= prec);
        }
        /// <summary>
        /// Always null here; a subclass may override it.
        /// </summary>
        public virtual TrafoResult InitialTrafoResult
        {
            get
            {
                return null;
            }
        }

        public List<IPrecamberRecord> Precamber
        {
            get { return _PrecamberRecords; }
        }
        public string PrecamberFile
        {
            get { return _PrecamberFile; }
        }
        #endregion
        #region wrap small properties
        /// <summary>
        /// Set once by the file-based constructor; the parameterless constructor leaves it at the
        /// enum's default value.
        /// </summary>
        public VerticalCurveType VerticalCurveType { get; private set; }
       
        /// <summary>
        /// Enumerates the chainage jumps.
        /// </summary>
        /// <returns>IEnumerable&lt;StationEquationElem&gt;.</returns>
        internal IEnumerable<StationEquationElem> EnumerateChainageJumps()
        {
            // A null list ends the sequence at once; otherwise items are yielded lazily from the
            // live list in its order.
            if (_SeqList == null)
                yield break;

            foreach (var item in _SeqList)
            {
                yield return item;
            }
        }


        #endregion
        #endregion
    }
}
