/*
 * Turns a track into delimited text rows with a fixed column set. Construction builds the columns,
 * and Initialize then writes a comment line with the unit system and decimal separator followed by
 * the header, so both come before any row. Rows come from one of two WriteTrack overloads: one
 * samples at spline knots, the other at even station steps through GenerateData. Each sampled
 * ITrackInfo passes through every column's value function in order. Coordinates are read via the
 * shared TrackCoordinateProvider, while cant, gauge and reference sides come from casting each row
 * to ILocalTrackInfo.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.IO.CsvFiles.Generic;
using Brimeto.Rw.IO.Track;

namespace Brimeto.Rw.IO.CsvFiles.Track
{
    /// <summary>
    ///     Writes an iRTM spline to an ASCII file (.csv).
    /// </summary>
    public class TrackWriter : GenericCsvStreamWriter<ITrackInfo>
    {
        /// <summary>
        /// Builds the fixed layout; the array order is the field order in each row and the name
        /// order in the header. Coordinates and chainage use the large display style, cant and
        /// gauge the small one. Cant, gauge and both reference-side columns cast the row to
        /// ILocalTrackInfo, so a row not implementing it throws InvalidCastException when it is
        /// written.
        /// </summary>
        private static ICsvExportColumn<ITrackInfo>[] CreateColumns(UnitDisplayStyle large, UnitDisplayStyle small, IFormatProvider p, TrackCoordinateProvider provider, GlobalStationFormat globalStationFormat)
        {
            // Chainage always uses one fixed station format, while FormattedChainage uses the
            // caller's format and ChainageFormat writes that format's integer enum value, so a
            // reader gets both a stable value and the chosen rendering. Code is always empty,
            // PrismSide always 1 and LineName a constant.
            return new ICsvExportColumn<ITrackInfo>[]
            {
                // TrackCsvFile.PointNo.ExportHeader
                new AutoincrementExportColumn<ITrackInfo>("PointNo"),

                // TrackCsvFile.Code.ExportHeader
                new StringExportColumn<ITrackInfo>("Code", t => string.Empty), //do not export codes

                // TrackCsvFile.EastingL.ExportHeader
                new DoubleExportColumn<ITrackInfo>("EastingL", large, p, provider.LeftPointXFunc),
                // TrackCsvFile.NorthingL.ExportHeader
                new DoubleExportColumn<ITrackInfo>("NorthingL", large, p, provider.LeftPointYFunc),
                // TrackCsvFile.ElevationL.ExportHeader
                new DoubleExportColumn<ITrackInfo>("ElevationL", large, p, provider.LeftPointZFunc),


                // TrackCsvFile.EastingC.ExportHeader
                new DoubleExportColumn<ITrackInfo>("EastingC", large, p, provider.MidPointXFunc),
                // TrackCsvFile.NorthingC.ExportHeader
                new DoubleExportColumn<ITrackInfo>("NorthingC", large, p, provider.MidPointYFunc),
                // TrackCsvFile.ElevationC.ExportHeader
                new DoubleExportColumn<ITrackInfo>("ElevationC", large, p, provider.MidPointZFunc),

                // TrackCsvFile.EastingR.ExportHeader
                new DoubleExportColumn<ITrackInfo>("EastingR", large, p, provider.RightPointXFunc),
                // TrackCsvFile.NorthingR.ExportHeader
                new DoubleExportColumn<ITrackInfo>("NorthingR", large, p, provider.RightPointYFunc),
                // TrackCsvFile.ElevationR.ExportHeader
                new DoubleExportColumn<ITrackInfo>("ElevationR", large, p, provider.RightPointZFunc),

                // TrackCsvFile.SignedCant.ExportHeader
                new DoubleExportColumn<ITrackInfo>("SignedCant", small, p, t => ((ILocalTrackInfo)t).GetSignedCant()),
                // TrackCsvFile.Gauge.ExportHeader
                new DoubleExportColumn<ITrackInfo>("Gauge", small, p, t => ((ILocalTrackInfo)t).Gauge),

                // TrackCsvFile.Chainage.ExportHeader
                new GlobalStationExportColumn<ITrackInfo>("Chainage", large, p, GlobalStationFormat.OneDecimalWithGluedStation100, t => t.GlobalStation),

                // "Chainage format":
                new StringExportColumn<ITrackInfo>("ChainageFormat", _ => ((int)globalStationFormat).ToString()),

                // TrackCsvFile.FormattedChainage.ExportHeader
                new GlobalStationExportColumn<ITrackInfo>("FormattedChainage", large, p, globalStationFormat, t => t.GlobalStation),

                // TrackCsvFile.LineName.ExportHeader
                new StringExportColumn<ITrackInfo>("LineName", _ => "ExportedFromGSO2"),

                // TrackCsvFile.PrismSide.ExportHeader
                new StringExportColumn<ITrackInfo>("PrismSide", _ => "1"),
                // TrackCsvFile.HeightRefSide.ExportHeader
                new StringExportColumn<ITrackInfo>("HeightRefSide", t => RefSideToString(((ILocalTrackInfo)t).HeightReferenceRail)),
                // TrackCsvFile.PositionRefSide.ExportHeader
                new StringExportColumn<ITrackInfo>("PositionRefSide", t => RefSideToString(((ILocalTrackInfo)t).PositionReferenceRail))
            };
        }

        /// <summary>
        /// Maps Left to 0 and every other Side value, not only Right, to 1.
        /// </summary>
        private static string RefSideToString(Side refSide)
        {
            return refSide == Side.Left ? "0" : "1";
        }

        /// <summary>
        /// Returns the plain station value; overlength stations raise NotSupportedException
        /// carrying the station's text.
        /// </summary>
        private static double ConvertGlobalStation(Station s)
        {
            if (s.IsOverlength)
                throw new NotSupportedException(s.ToString());
            return s.Value;
        }

        /// <summary>
        ///     Initializes an instance of the TrackWriter class.
        /// </summary>
        /// <param name="provider">The iRTM spline.</param>
        /// <param name="stream">A writable stream.</param>
        /// <param name="system">The distance unit system.</param>
        /// <param name="large">Unit display style for large distances (for example coordinates).</param>
        /// <param name="small">Unit display style for small distances (for example cant).</param>
        /// <param name="columnSeparator">Column delimiter.</param>
        /// <param name="nf">Number format of <c>double</c> and <c>float</c> values.</param>
        /// <param name="globalStationFormat"> </param>
        public TrackWriter(TrackCoordinateProvider provider, Stream stream, DistanceUnitSystem system, UnitDisplayStyle large, UnitDisplayStyle small, string columnSeparator, NumberFormatInfo nf, GlobalStationFormat globalStationFormat)
            : base(stream, CreateColumns(large, small, nf, provider, globalStationFormat))
        {
            // Runs after the base constructor has set up the output, so the comment and header
            // lines become the first lines written.
            Initialize(system, columnSeparator, nf);
        }

        /// <summary>
        ///     Initializes an instance of the TrackWriter class.
        /// </summary>
        /// <param name="provider">The iRTM spline.</param>
        /// <param name="filename">The name of the .csv file to be written.</param>
        /// <param name="system">The distance unit system.</param>
        /// <param name="large">Unit display style for large distances (for example coordinates).</param>
        /// <param name="small">Unit display style for small distances (for example cant).</param>
        /// <param name="columnSeparator">Column delimiter.</param>
        /// <param name="nf">Number format of <c>double</c> and <c>float</c> values.</param>
        /// <param name="globalStationFormat"> </param>
        public TrackWriter(TrackCoordinateProvider provider, string filename, DistanceUnitSystem system, UnitDisplayStyle large, UnitDisplayStyle small, string columnSeparator, NumberFormatInfo nf, GlobalStationFormat globalStationFormat)
            : base(filename, CreateColumns(large, small, nf, provider, globalStationFormat))
        {
            try
            {
                Initialize(system, columnSeparator, nf);
            }
            catch
            {
                // The base has already opened the file, and the caller never gets the writer to close it.
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// The separator must be exactly one character because FieldSeparator holds a char; an
        /// empty or longer string throws ArgumentException. CommentQualifier is set before
        /// WriteComment so the comment line is marked with #. Example: separator ';' and decimal
        /// separator ',' give UnitSystem=&lt;system&gt;;DecimalSeparator=, as the comment body.
        /// </summary>
        private void Initialize(DistanceUnitSystem system, string columnSeparator, NumberFormatInfo nf)
        {
            if (columnSeparator.Length != 1)
                throw new ArgumentException(columnSeparator);
            FieldSeparator = columnSeparator[0];
            CommentQualifier = "#";
            string comment = "UnitSystem=" + system + FieldSeparator + "DecimalSeparator=" + nf.NumberDecimalSeparator;
            WriteComment(comment);
            WriteHeader();
        }

        /// <summary>
        ///     Writes an iRTM spline track to CSV. Only control points of the underlying spline function are exported.
        /// </summary>
        /// <param name="track">The iRTM spline.</param>
        public void WriteTrack(BSplineTrack track)
        {
            if (track == null) throw new ArgumentNullException("track");

            // a and b are the spline parameters of the local begin and end stations, so only knots
            // within [a, b] are exported and the rows span exactly the local range.
            double a = track.EvaluateAtLocalStation(track.LocalBeginStation).ParametricSplineLocation;
            double b = track.EvaluateAtLocalStation(track.LocalEndStation).ParametricSplineLocation;
            double[] knots = track.LocalTrack.ReferenceSpline.Knots;

            // NaN makes the first distance comparison false, so the first knot in range is always
            // written.
            double lastLocalStation = Double.NaN;
            // The early return at the first knot beyond b relies on the knot array being in
            // ascending order.
            foreach (double d in knots)
            {
                if (d < a) continue;
                if (d > b) return;
                ITrackInfo rti = track.EvaluateAtParametric(d);
                // Repeated knots evaluate to the same station; a knot within 1E-3 of the last
                // written local station is skipped, so each position appears once.
                if (Math.Abs(rti.LocalStation - lastLocalStation) < 1E-3)
                    continue;
                lastLocalStation = rti.LocalStation;
                WriteCsvItem(rti);
            }
        }

        /// <summary>
        ///     Generates a CSV file from an iRTM spline track with a specific step size.
        /// </summary>
        /// <param name="track">The iRTM spline.</param>
        /// <param name="stepSize">Step size.</param>
        /// <param name="roundToNextMultiple">If <c>true</c>, next multiple of <c>stepSize</c> after the spline's start point is exported.</param>
        public void WriteTrack(BSplineTrack track, double stepSize, bool roundToNextMultiple)
        {
            if (track == null) throw new ArgumentNullException("track");
            if (Double.IsNaN(stepSize) || Double.IsInfinity(stepSize) || stepSize <= 0)
                throw new ArgumentOutOfRangeException("stepSize", "invalid step size " + stepSize);

            // Rows are written as GenerateData yields them; the arguments are checked here up
            // front because an iterator's own checks only run once enumeration starts.
            foreach (ITrackInfo ti in GenerateData(track, stepSize, roundToNextMultiple))
                WriteCsvItem(ti);
        }

        /// <summary>
        /// Samples by internal station. It always yields the begin station, then optionally the
        /// first multiple of stepSize after it, then every stepSize from that start while below the
        /// end, and finally the end station. Example with begin 12.3, end 31 and step 5: with
        /// rounding the rows are 12.3, 15, 20, 25, 30, 31; without rounding they are 12.3, 17.3,
        /// 22.3, 27.3, 31.
        /// </summary>
        public static IEnumerable<ITrackInfo> GenerateData(BSplineTrack track, double stepSize, bool roundToNextMultiple)
        {
            if (track == null) throw new ArgumentNullException("track");
            if (Double.IsNaN(stepSize) || stepSize <= 0) throw new ArgumentOutOfRangeException("stepSize");

            //write first begin
            double start = track.InternalBeginStation;
            ITrackInfo ti = track.EvaluateAtInternalStation(start);
            yield return ti;

            if (roundToNextMultiple)
            {                        
                // start moves to the multiple even when no extra row is yielded, so later steps
                // stay aligned to multiples of stepSize.
                start = DoubleExtensions.CeilingToNearest(start, stepSize);
                // When begin already lies on a multiple, the rounded start is less than 0.01 above
                // it and is not yielded twice.
                if (start - ti.InternalStation > 0.01)
                {
                    ti = track.EvaluateAtInternalStation(start);
                    yield return ti;
                }
            }

            //write in between
            int count = 1;
            double endStation = track.InternalEndStation;
            double nextExport;
            // Each station is start plus count times stepSize rather than a running sum, so
            // rounding error does not build up; the strict comparison leaves the end station to
            // the final block.
            while ((nextExport = start + count * stepSize) < endStation)
            {
                ti = track.EvaluateAtInternalStation(nextExport);
                yield return ti;

                count++;
            }

            // The end is yielded only if it lies more than 0.01 past the last row. If the last
            // step lands within 0.01 below the end, that step stays the final row. A track shorter
            // than 0.01 yields only its begin row.
            if (endStation - ti.InternalStation > 0.01)
            {
                //write last end
                ti = track.EvaluateAtInternalStation(endStation);
                yield return ti;
            }
        }

    }
}
