/*
 * Reads a semicolon-separated job file row by row and builds a GedoRecJobFile from it. The first
 * field of each row picks its record type. Setup rows (0) and trolley-settings rows (10) replace
 * the current station and settings, which are carried from row to row as ref arguments.
 * Reference-point rows (2) and line-point rows (3) are bound to whatever station and settings were
 * read last. Reference points are kept by point number and line points are grouped by line name in
 * instance state; CreateJob hands both to the job once every row is read, so a point only sees
 * setups that appear above it in the file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.IO.CsvFiles.GedoRecJobFiles
{
    public class GedoRecJobFileReader
    {
        /// <summary>
        /// Invariant culture, so numbers in the file are read with '.' as the decimal separator
        /// whatever the machine's locale.
        /// </summary>
        private static readonly IFormatProvider Nf = NumberFormatInfo.InvariantInfo;

        /// <summary>
        /// Keyed by point number; a later row with the same number replaces the earlier point.
        /// </summary>
        private readonly Dictionary<string, TotalStationPoint> _referencePoints;

        /// <summary>
        /// Line points grouped by line name, kept in row order within each line.
        /// </summary>
        private readonly Dictionary<string, List<Intern.GedoRecLinePoint>> _lines;

        /// <summary>
        /// Name of the line that the previous row extended; setup and settings rows clear it, so a
        /// line can only be continued by rows that directly follow it.
        /// </summary>
        private string _currentLineName;

        /// <summary>
        /// Station and settings start as null, so line or reference rows that appear before the
        /// first valid setup and settings rows are skipped.
        /// </summary>
        public static GedoRecJobFile Load(string filename)
        {
            var reader = new GedoRecJobFileReader();
            using (var csv = new CsvStreamReader(filename) { FieldSeparator = ';' })
            {
                TotalStationSetup station = null;
                GedoRecJobTrolleySettings trolleySettings = null;

                // Rows are handled strictly in file order; station and settings are passed by ref
                // so that each setup or settings row takes effect for the rows after it.
                foreach (var row in csv.ReadCsvItems())
                    reader.ParseLine(row, ref station, ref trolleySettings);
            }
            // Built only after the using block has disposed the CSV reader, from state that
            // ParseLine has filled.
            return reader.CreateJob();
        }

        /// <summary>
        /// Same flow as the path overload, reading from a stream instead.
        /// </summary>
        public static GedoRecJobFile Load(Stream stream)
        {
            var reader = new GedoRecJobFileReader();
            using (var csv = new CsvStreamReader(stream) { FieldSeparator = ';' })
            {
                TotalStationSetup station = null;
                GedoRecJobTrolleySettings trolleySettings = null;

                foreach (var row in csv.ReadCsvItems())
                    reader.ParseLine(row, ref station, ref trolleySettings);
            }
            return reader.CreateJob();
        }

        private GedoRecJobFileReader()
        {
            _referencePoints = new Dictionary<string, TotalStationPoint>();
            _lines = new Dictionary<string, List<Intern.GedoRecLinePoint>>();
        }

        /// <summary>
        /// Yields one line per name that holds at least two points; a name with a single point is
        /// left out silently, since GedoRecLine would reject it.
        /// </summary>
        internal IEnumerable<GedoRecLine> ValidLines
        {
            get
            {
                foreach (var kvp in _lines)
                {
                    var lineName = kvp.Key;
                    var arr = kvp.Value.ToArray();
                    if (arr.Length >= 2)
                        yield return new GedoRecLine(lineName, arr);
                }
            }
        }

        internal GedoRecJobFile CreateJob()
        {
            return new GedoRecJobFile(_referencePoints, ValidLines);
        }

        private void ParseLine(string[] row, ref TotalStationSetup station, ref GedoRecJobTrolleySettings trolleySettings)
        {
            // A non-integer record type aborts the whole load, with the raw row as the message; an
            // integer type not handled below is ignored.
            if (!int.TryParse(row[0], out int recordType))
                throw new InvalidDataException($"{string.Join(";", row)}");

            switch (recordType)
            {
                // Later points use this setup; a null result (short or unparsable row) makes them
                // be skipped until a valid setup follows.
                case 0:
                    station = ParseSetup(row);
                    _currentLineName = null;
                    return;
                case 10:
                    trolleySettings = ParseSettings(row);
                    _currentLineName = null;
                    return;
                case 2:
                    ParseTopoPoint(row, station);
                    return;
                case 3:
                    ParseLinePoint(row, station, trolleySettings);
                    return;
            }
        }

        /// <summary>
        /// Builds the station from a type-0 row; fewer than twelve fields, or any field that fails
        /// to parse, returns null instead of throwing, which quietly disables the points below it.
        /// </summary>
        private TotalStationSetup ParseSetup(string[] row)
        {
            //; (0) Setup; (1) Ptno; (2) Code; (3) E; (4) N; (5) H; (6) I; (7) Orientation; (8) I.Ht;
            //; (9) Resection type; (10) Scale type; (11) Elevation computed;
            if (row.Length < 12) return null;

            var ptNo = row[1];
            var code = row[2];

            if (!double.TryParse(row[3], NumberStyles.Float, Nf, out double zE)) return null;
            if (!double.TryParse(row[4], NumberStyles.Float, Nf, out double zN)) return null;
            if (!double.TryParse(row[5], NumberStyles.Float, Nf, out double zH)) return null;

            var stationPt = new Point3D(zE, zN, zH);

            // Column 6 is read as the scale factor that CalculatePrismPoint applies to horizontal
            // offsets.
            if (!double.TryParse(row[6], NumberStyles.Float, Nf, out double scale)) return null;
            if (!double.TryParse(row[7], NumberStyles.Float, Nf, out double orientation)) return null;
            if (!double.TryParse(row[8], NumberStyles.Float, Nf, out double instrumentHeight)) return null;

            if (!int.TryParse(row[9], out int resectionType)) return null;
            if (!int.TryParse(row[10], out int scaleType)) return null;
            // Any value above zero counts as true for the elevation flag.
            if (!int.TryParse(row[11], out int isElevationComputed)) return null;

            // The file holds the orientation in gon, but TotalStationPoint adds it to angles in
            // radians, so it is converted here; e.g. 100 gon becomes π/2.
            var orientationRad = Angle.FromGon(orientation).Rad;

            return new TotalStationSetup(ptNo, code, stationPt, scale, orientationRad, instrumentHeight
                , (TotalStationResectionType)resectionType, (TotalStationScaleType)scaleType, isElevationComputed > 0);
        }

        /// <summary>
        /// Builds trolley settings from a type-10 row; like the setup, a short or unparsable row
        /// yields null, and the line points that follow are then dropped. Columns 6–7 hold the
        /// movable-side offset and 8–9 the centre offset; they are passed in the constructor's own
        /// order, centre before movable.
        /// </summary>
        private GedoRecJobTrolleySettings ParseSettings(string[] row)
        {
            if (row.Length < 10) return null;

            var trolleyFilename = row[3];

            if (!double.TryParse(row[1], NumberStyles.Float, Nf, out double refGauge)) return null;
            if (!double.TryParse(row[2], NumberStyles.Float, Nf, out double cantBase)) return null;
            if (!double.TryParse(row[4], NumberStyles.Float, Nf, out double dqFix)) return null;
            if (!double.TryParse(row[5], NumberStyles.Float, Nf, out double dhFix)) return null;
            if (!double.TryParse(row[6], NumberStyles.Float, Nf, out double dqMov)) return null;
            if (!double.TryParse(row[7], NumberStyles.Float, Nf, out double dhMov)) return null;
            if (!double.TryParse(row[8], NumberStyles.Float, Nf, out double dqCtr)) return null;
            if (!double.TryParse(row[9], NumberStyles.Float, Nf, out double dhCtr)) return null;

            return new GedoRecJobTrolleySettings(trolleyFilename, refGauge, cantBase, dqFix, dhFix, dqCtr, dhCtr, dqMov, dhMov);
        }


        /// <summary>
        /// Unlike the setup parsers, a malformed number here makes double.Parse throw and ends the
        /// load; only a short row or a missing setup skips the point silently.
        /// </summary>
        private void ParseTopoPoint(string[] row, TotalStationSetup station)
        {
            if (row.Length < 11) return;
            if (station == null) return;

            var ptNo = row[1].Trim();
            var code = row[2].Trim();

            var easting = double.Parse(row[3], Nf);
            var northing = double.Parse(row[4], Nf);
            var elevation = double.Parse(row[5], Nf);

            var dist = double.Parse(row[6], Nf);
            // Angles are stored in gon and handed on in radians.
            var hori = Angle.FromGon(double.Parse(row[7], Nf));
            var vert = Angle.FromGon(double.Parse(row[8], Nf));

            var prismConst = double.Parse(row[9], Nf);
            var targetHeigh = double.Parse(row[10], Nf);

            //###  2  1.TotalStationPoint
            //## (0) type (1)Ptno (2)code (3)Easting (4)Northing (5)Elevation (6)Dist (7)Hori(gon) (8)Vert(gon) (9)PrismConstant (10)TargetHeight
            var targetPoint = new Point3D(easting, northing, elevation);
            // The prism centre is recomputed from the polar values, and the constructor throws if
            // the file coordinate differs by more than the target height explains.
            var totalStationPointMeasurement = new TotalStationPoint(ptNo, code, targetPoint, station, dist, hori.Rad, vert.Rad, prismConst, targetHeigh);

            // Duplicate point numbers: the last row wins.
            if (_referencePoints.ContainsKey(ptNo))
                _referencePoints[ptNo] = totalStationPointMeasurement;
            else
                _referencePoints.Add(ptNo, totalStationPointMeasurement);
        }

        /// <summary>
        /// Adds a type-3 row to its named line. The row needs 17 fields plus both a current setup
        /// and current settings, or it is dropped without notice. Numbers that fail to parse throw,
        /// and so does an unknown prism adapter code.
        /// </summary>
        private void ParseLinePoint(string[] row, TotalStationSetup station, GedoRecJobTrolleySettings trolleySettings)
        {
            if (row.Length < 17) return;
            if (station == null) return;
            if (trolleySettings == null) return;

            var lineName = row[1].Trim();
            var ptNo = row[2].Trim();
            var code = row[3].Trim();

            var easting = double.Parse(row[4], Nf);
            var northing = double.Parse(row[5], Nf);
            var elevation = double.Parse(row[6], Nf);

            var dist = double.Parse(row[7], Nf);
            var hori = Angle.FromGon(double.Parse(row[8], Nf));
            var vert = Angle.FromGon(double.Parse(row[9], Nf));

            var prismConst = double.Parse(row[10], Nf);
            var targetHeight = double.Parse(row[11], Nf);

            var dq = double.Parse(row[12], Nf);
            var dh = double.Parse(row[13], Nf);

            var prismAdapter = ParseGedoRecPrismPosition(row[14]);

            // Column 15 gives the height-reference side and column 16 the fixed trolley side;
            // codes other than 0 or 1 become Side.Unknown here instead of failing.
            var heightRef = ParseGedoRecSide(row[15]);
            var fixedSide = ParseGedoRecSide(row[16]);

            var targetPoint = new Point3D(easting, northing, elevation);
            var totalStationPointMeasurement = new TotalStationPoint(ptNo, code, targetPoint, station, dist, hori.Rad, vert.Rad, prismConst, targetHeight);
            var linePoint = new Intern.GedoRecLinePoint(totalStationPointMeasurement, dq, dh, prismAdapter, heightRef, fixedSide, trolleySettings);

            // A name already seen is accepted only when the previous row extended the same line;
            // e.g. rows A, A, B, A throw on the fourth row, and so do A, setup, A.
            if (_lines.TryGetValue(lineName, out var pts))
            {
                if (_currentLineName != lineName)
                {
                    // All line points associated to a line must be listed in consecutive blocks of lines.
                    // Multiple lines with the same name lead to problems with the
                    // assignment of total station points to a specific line.

                    throw new NotSupportedException($"Duplicate line name '{lineName}' would require station merge");
                }
                pts.Add(linePoint);
            }
            else pts = new List<Intern.GedoRecLinePoint> { linePoint };

            // Stores the new list for a name seen for the first time; for an existing name it
            // assigns the same list again.
            _lines[lineName] = pts;
            _currentLineName = lineName;
        }

        /// <summary>
        /// 0 is left and 1 is right; anything else, including text that is not a number, is
        /// Unknown, which CreateTrackData rejects as a fixed side.
        /// </summary>
        private static Side ParseGedoRecSide(string str)
        {
            if (!int.TryParse(str, out int val)) return Side.Unknown;
            switch (val)
            {
                case 0: return Side.Left;
                case 1: return Side.Right;
                default: return Side.Unknown;
            }
        }

        /// <summary>
        /// Strict, unlike the side parser: only 0, 1 and 2 are accepted and everything else throws.
        /// </summary>
        private static PrismAdapter ParseGedoRecPrismPosition(string str)
        {
            if (!int.TryParse(str, out int val))
                throw new InvalidDataException($"PrismSide '{str}'");

            switch (val)
            {
                case 0:
                    return PrismAdapter.Left;
                case 1:
                    return PrismAdapter.Right;
                case 2:
                    return PrismAdapter.Center;
                default:
                    throw new InvalidDataException($"PrismSide '{str}'");
            }
        }
    }
}
