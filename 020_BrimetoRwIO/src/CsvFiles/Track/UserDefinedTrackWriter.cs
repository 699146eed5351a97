/*
 * Writes track rows whose columns are chosen and named by the caller. Each IGenericCsvColumn
 * descriptor becomes one column, in the given order, bound either to a coordinate function of the
 * shared TrackCoordinateProvider or to a value read from the row as ILocalTrackInfo. The base
 * receives a UTF-8 encoding that requests a byte order mark. The constructor stores the header
 * flag and comments before calling Initialize, which uses them to decide whether comment lines and
 * the header row precede the data. Rows then come from WriteTrack at spline knots, or at even
 * steps via TrackWriter.GenerateData, so step sampling matches the fixed-layout writer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.IO.CsvFiles.Generic;
using Brimeto.Rw.IO.Track;

namespace Brimeto.Rw.IO.CsvFiles.Track
{
    /// <summary>
    /// Writer for user defined exports.
    /// </summary>
    public class UserDefinedTrackWriter : GenericCsvStreamWriter<ITrackInfo>
    {
        /// <summary>
        /// When false, the output holds data rows only, with no comment lines and no header.
        /// </summary>
        private readonly bool _exportHeaders;
        /// <summary>
        /// Written one per line in array order, only when headers are exported; ignored otherwise.
        /// </summary>
        private readonly string[] _comments;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserDefinedTrackWriter"/> class.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="columnSeparator">The column separator.</param>
        /// <param name="nf">The nf.</param>
        /// <param name="exportHeaders">if set to <c>true</c> [export headers].</param>
        /// <param name="headers">The headers.</param>
        /// <param name="comments">The comments.</param>
        public UserDefinedTrackWriter(TrackCoordinateProvider provider, Stream stream, string columnSeparator, NumberFormatInfo nf, bool exportHeaders, IGenericCsvColumn[] headers, string[] comments)
            : base(stream, new UTF8Encoding(true), CreateColumns(headers, provider, nf))
        {
            // Both fields must be assigned before Initialize, which reads them.
            _exportHeaders = exportHeaders;
            _comments = comments;
            Initialize(columnSeparator);
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="UserDefinedTrackWriter"/> class.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <param name="filename">The filename.</param>
        /// <param name="columnSeparator">The column separator.</param>
        /// <param name="nf">The nf.</param>
        /// <param name="exportHeaders">if set to <c>true</c> [export headers].</param>
        /// <param name="headers">The headers.</param>
        /// <param name="comments">The comments.</param>
        public UserDefinedTrackWriter(TrackCoordinateProvider provider, string filename, string columnSeparator, NumberFormatInfo nf, bool exportHeaders, IGenericCsvColumn[] headers, string[] comments)
            : base(filename, new UTF8Encoding(true), CreateColumns(headers, provider, nf))
        {
            _exportHeaders = exportHeaders;
            _comments = comments;
            try
            {
                Initialize(columnSeparator);
            }
            catch
            {
                // The base has already opened the file, and the caller never gets the writer to close it.
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Writes an iRTM spline track to CSV. Only control points of the underlying spline function are exported.
        /// </summary>
        /// <param name="track">The iRTM spline.</param>
        public void WriteTrack(BSplineTrack track)
        {
            if (track == null) throw new ArgumentNullException("track");

            // Same knot sampling as the fixed-layout writer. Only knots whose parameter lies
            // between those of the local begin and end stations are exported, in ascending order.
            // Knots within 1E-3 of the last written local station are skipped, and the NaN start
            // lets the first one through.
            double a = track.EvaluateAtLocalStation(track.LocalBeginStation).ParametricSplineLocation;
            double b = track.EvaluateAtLocalStation(track.LocalEndStation).ParametricSplineLocation;
            double[] knots = track.LocalTrack.ReferenceSpline.Knots;

            double lastLocalStation = Double.NaN;
            foreach (double d in knots)
            {
                if (d < a) continue;
                if (d > b) return;
                ITrackInfo rti = track.EvaluateAtParametric(d);
                if (Math.Abs(rti.LocalStation - lastLocalStation) < 1E-3)
                    continue;
                lastLocalStation = rti.LocalStation;
                WriteCsvItem(rti);
            }
        }

        /// <summary>
        /// Generates a CSV file from an iRTM spline track with a specific step size.
        /// </summary>
        /// <param name="track">The iRTM spline.</param>
        /// <param name="stepSize">Step size.</param>
        /// <param name="roundToNextMultiple">If <c>true</c>, next multiple of <c>stepSize</c> after the spline's start point is exported.</param>
        public void WriteTrack(BSplineTrack track, double stepSize, bool roundToNextMultiple)
        {
            if (track == null) throw new ArgumentNullException("track");
            if (Double.IsNaN(stepSize) || Double.IsInfinity(stepSize) || stepSize <= 0)
                throw new ArgumentOutOfRangeException("stepSize", "invalid step size " + stepSize);

            // Delegates sampling to TrackWriter.GenerateData, so begin, optional rounded start,
            // step and end rows follow the same rules and 0.01 tolerances.
            foreach (ITrackInfo ti in TrackWriter.GenerateData(track, stepSize, roundToNextMultiple))
                WriteCsvItem(ti);
        }

        /// <summary>
        /// A separator that is not exactly one character throws ArgumentException. With headers
        /// off, the comment qualifier is never set; with headers on, a null comments array makes
        /// the foreach throw NullReferenceException.
        /// </summary>
        private void Initialize(string columnSeparator)
        {
            if (columnSeparator.Length != 1)
                throw new ArgumentException(columnSeparator);
            FieldSeparator = columnSeparator[0];
            if (_exportHeaders)
            {
                CommentQualifier = "#";
                foreach (string s in _comments)
                    WriteComment(s);
                WriteHeader();
            }
        }

        /// <summary>
        /// Maps each descriptor to a column by its ExportHeaderType, using the descriptor's own
        /// header text and unit display style, and keeps the descriptor order.
        /// A type not listed in the switch adds no column, so the header and rows simply leave it
        /// out.
        /// </summary>
        private static ICsvExportColumn<ITrackInfo>[] CreateColumns(IEnumerable<IGenericCsvColumn> headers, TrackCoordinateProvider provider, IFormatProvider formatProvider)
        {
            var list = new List<ICsvExportColumn<ITrackInfo>>();
            foreach (IGenericCsvColumn h in headers)
            {
                switch (h.ExportHeaderType)
                {
                    case ExportHeaderType.HeightReferenceRail:
                        // TriStateTranslation is looked up with -1 for Left, 1 for Right and 0 for
                        // any other side; for example, a descriptor mapping -1 to L writes L for a
                        // left height reference. Each lambda captures its own iteration's h, so
                        // every column reads its own descriptor.
                        list.Add(new StringExportColumn<ITrackInfo>(h.Header, t => ((ILocalTrackInfo)t).HeightReferenceRail == Side.Left ? h.TriStateTranslation[-1] : ((ILocalTrackInfo)t).HeightReferenceRail == Side.Right ? h.TriStateTranslation[1] : h.TriStateTranslation[0]));
                        continue;
                    case ExportHeaderType.PositionReferenceRail:
                        list.Add(new StringExportColumn<ITrackInfo>(h.Header, t => ((ILocalTrackInfo)t).PositionReferenceRail == Side.Left ? h.TriStateTranslation[-1] : ((ILocalTrackInfo)t).PositionReferenceRail == Side.Right ? h.TriStateTranslation[1] : h.TriStateTranslation[0]));
                        continue;
                    case ExportHeaderType.LeftEasting:
                        list.Add(new DoubleExportColumn<ITrackInfo>(h.Header, h.UnitDisplayStyle, formatProvider, provider.LeftPointXFunc));
                        continue;
                    case ExportHeaderType.LeftNorthing:
                        list.Add(new DoubleExportColumn<ITrackInfo>(h.Header, h.UnitDisplayStyle, formatProvider, provider.LeftPointYFunc));
                        continue;
                    case ExportHeaderType.LeftElevation:
                        list.Add(new DoubleExportColumn<ITrackInfo>(h.Header, h.UnitDisplayStyle, formatProvider, provider.LeftPointZFunc));
                        continue;
                    case ExportHeaderType.RightEasting:
                        list.Add(new DoubleExportColumn<ITrackInfo>(h.Header, h.UnitDisplayStyle, formatProvider, provider.RightPointXFunc));
                        continue;
                    case ExportHeaderType.RightNorthing:
                        list.Add(new DoubleExportColumn<ITrackInfo>(h.Header, h.UnitDisplayStyle, formatProvider, provider.RightPointYFunc));
                        continue;
                    case ExportHeaderType.RightElevation:
                        list.Add(new DoubleExportColumn<ITrackInfo>(h.Header, h.UnitDisplayStyle, formatProvider, provider.RightPointZFunc));
                        continue;
                    case ExportHeaderType.CenterEasting:
                        list.Add(new DoubleExportColumn<ITrackInfo>(h.Header, h.UnitDisplayStyle, formatProvider, provider.MidPointXFunc));
                        continue;
                    case ExportHeaderType.CenterNorthing:
                        list.Add(new DoubleExportColumn<ITrackInfo>(h.Header, h.UnitDisplayStyle, formatProvider, provider.MidPointYFunc));
                        continue;
                    case ExportHeaderType.CenterElevation:
                        list.Add(new DoubleExportColumn<ITrackInfo>(h.Header, h.UnitDisplayStyle, formatProvider, provider.MidPointZFunc));
                        continue;
                    case ExportHeaderType.ElevationGradient:
                        list.Add(new DoubleExportColumn<ITrackInfo>(h.Header, h.UnitDisplayStyle, formatProvider, t => ((ILocalTrackInfo)t).GetElevationOnGradient()));
                        continue;
                    case ExportHeaderType.Cant:
                        // Cant writes the value of GetCant, while SignedCant writes
                        // GetSignedCant. Both, like gauge and ElevationGradient, cast the row to
                        // ILocalTrackInfo.
                        list.Add(new DoubleExportColumn<ITrackInfo>(h.Header, h.UnitDisplayStyle, formatProvider, t => ((ILocalTrackInfo)t).GetCant()));
                        continue;
                    case ExportHeaderType.SignedCant:
                        list.Add(new DoubleExportColumn<ITrackInfo>(h.Header, h.UnitDisplayStyle, formatProvider, t => ((ILocalTrackInfo)t).GetSignedCant()));
                        continue;
                    case ExportHeaderType.Gauge:
                        list.Add(new DoubleExportColumn<ITrackInfo>(h.Header, h.UnitDisplayStyle, formatProvider, t => ((ILocalTrackInfo)t).Gauge));
                        continue;
                    case ExportHeaderType.Chainage:
                        // Converted when each row is written, so an overlength station throws
                        // NotSupportedException during writing, not during construction.
                        list.Add(new DoubleExportColumn<ITrackInfo>(h.Header, h.UnitDisplayStyle, formatProvider, t => ConvertGlobalStation(t.GlobalStation)));
                        continue;
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Returns the plain station value and refuses overlength stations, using the station's
        /// text as the message.
        /// </summary>
        private static double ConvertGlobalStation(Station s)
        {
            if (s.IsOverlength)
                throw new NotSupportedException(s.ToString());
            return s.Value;
        }
    }
}
