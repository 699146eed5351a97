/*
 * Exports track points in a fixed seven-column layout: a running point number, an empty code, east
 * and north of the track axis, the elevation of the lower rail, the gauge and the absolute cant.
 * The column set is built once per writer and passed to the generic base, which evaluates each
 * column on every ITrackInfo handed to WriteCsvItem. Construction writes a comment line that names
 * the unit system and decimal separator, then the header, so rows can be written straight away.
 * Points are taken either at the spline's knots or at a fixed step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.IO.CsvFiles.Generic;

namespace Brimeto.Rw.IO.CsvFiles.Track
{
    public class GiCTrackWriter : GenericCsvStreamWriter<ITrackInfo>
    {
        static ICsvExportColumn<ITrackInfo>[] CreateColumns(UnitDisplayStyle large, UnitDisplayStyle small, IFormatProvider p)
        {
            // Gauge and cant use the small unit, rebuilt with 0 as its second argument, while the
            // coordinates and the elevation keep the large style as passed.
            var trackDisplayStyle = new UnitDisplayStyle(small.Unit, 0);

            // The elevation is the lower of the two rail heads, and cant is written without its
            // sign because the layout has no side column.
            return new List<ICsvExportColumn<ITrackInfo>> {
                new AutoincrementExportColumn<ITrackInfo>("PointNo"),
                new StringExportColumn<ITrackInfo>("Code", t => string.Empty),
                new DoubleExportColumn<ITrackInfo>("East(center)", large, p, t => t.GetTrackAxisDbStd().X),
                new DoubleExportColumn<ITrackInfo>("North(center)", large, p, t => t.GetTrackAxisDbStd().Y),
                new DoubleExportColumn<ITrackInfo>("Elev(lowerRail)", large, p, t => Math.Min(t.LeftRailAtMidOfRailHead.Z, t.RightRailAtMidOfRailHead.Z)),
                new DoubleExportColumn<ITrackInfo>("Gauge", trackDisplayStyle, p, t => t.Gauge),
                new DoubleExportColumn<ITrackInfo>("|Cant|", trackDisplayStyle, p, t => Math.Abs(t.GetSignedCant())),
            }.ToArray();
        }

        public GiCTrackWriter(Stream stream, DistanceUnitSystem system, UnitDisplayStyle large, UnitDisplayStyle small, string columnSeparator, NumberFormatInfo nf)
            : base(stream, CreateColumns(large, small, nf))
        {
            Initialize(system, columnSeparator, nf);
        }

        public GiCTrackWriter(string filename, DistanceUnitSystem system, UnitDisplayStyle large, UnitDisplayStyle small, string columnSeparator, NumberFormatInfo nf)
            : base(filename, CheckSeparator(columnSeparator, CreateColumns(large, small, nf)))
        {
            Initialize(system, columnSeparator, nf);
        }

        private static ICsvExportColumn<ITrackInfo>[] CheckSeparator(string columnSeparator, ICsvExportColumn<ITrackInfo>[] columns)
        {
            if (columnSeparator.Length != 1)
            {
                throw new ArgumentException(columnSeparator);
            }

            return columns;
        }

        private void Initialize(DistanceUnitSystem system, string columnSeparator, NumberFormatInfo nf)
        {
            // The separator must be exactly one character because FieldSeparator is a char; a tab
            // passes, while ", " throws with the separator itself as the message.
            if (columnSeparator.Length != 1)
            {
                throw new ArgumentException(columnSeparator);
            }

            FieldSeparator = columnSeparator[0];
            CommentQualifier = "#";

            //G&T projects need a comment line that ends with information about which
            //unitsystem and decimal separator the data has
            var comment = "UnitSystem=" + system + FieldSeparator.ToString() + "DecimalSeparator=" + nf.NumberDecimalSeparator;
            // The comment is written before the header, so it is the first line. With ';' as the
            // separator and ',' as the decimal separator it reads
            // UnitSystem=<system>;DecimalSeparator=,
            WriteComment(comment);

            WriteHeader();
        }

        public void WriteTrack(BSplineTrack track)
        {
            if (track == null)
                throw new ArgumentNullException("track");

            // The parametric locations of the begin and end stations bound which knots are
            // exported, because the knot vector can reach past the used part of the spline.
            var beginParametric = track.EvaluateAtLocalStation(track.LocalBeginStation).ParametricSplineLocation;
            var endParametric = track.EvaluateAtLocalStation(track.LocalEndStation).ParametricSplineLocation;

            var knots = track.LocalTrack.ReferenceSpline.Knots;

            double previsouLocalStation = double.NaN;
            foreach (double knot in knots)
            {
                if (knot < beginParametric)
                    continue;

                // Breaking here instead of continuing relies on the knots being in ascending
                // order.
                if (knot > endParametric)
                    break;

                var trackInfo = track.EvaluateAtParametric(knot);

                // Repeated knots map to the same station and would give duplicate rows, so a point
                // within 0.001 of the previous one is skipped. The NaN start makes the first
                // comparison false, so the first knot in range is always written.
                if (Math.Abs(trackInfo.LocalStation - previsouLocalStation) < 0.001)
                    continue;

                previsouLocalStation = trackInfo.LocalStation;
                WriteCsvItem(trackInfo);
            }
        }

        public void WriteTrack(BSplineTrack track, double stepSize, bool roundToNextMultiple)
        {
            if (track == null)
                throw new ArgumentNullException("track");

            // NaN and infinity are rejected explicitly because NaN gets past a plain <= 0 test.
            if (double.IsNaN(stepSize) ||
                double.IsInfinity(stepSize) ||
                stepSize <= 0.0)
            {
                throw new ArgumentOutOfRangeException("stepSize", "invalid step size " + stepSize);
            }

            var trackInfos = TrackWriter.GenerateData(track, stepSize, roundToNextMultiple);
            foreach (var trackInfo in trackInfos)
                WriteCsvItem(trackInfo);
        }
    }
}
