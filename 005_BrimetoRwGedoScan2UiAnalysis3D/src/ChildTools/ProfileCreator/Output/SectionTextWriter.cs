using System.Globalization;
using System.Text;
using Brimeto.Rw.Core.Filter;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Output
{
    /// <summary>
    /// Write track section to ascii format file
    /// </summary>
    internal class SectionTextWriter
    {
        /// <summary>
        /// Size at which buffered point lines are flushed to the file (4 MB)
        /// </summary>
        private const int BufferFlushThreshold = 4 * 1024 * 1024;

        /// <summary>
        /// Extra buffer capacity reserved beyond the flush threshold
        /// </summary>
        private const int ReservedBufferSize = 100;

        /// <summary>
        /// Section point output format
        /// </summary>
        internal enum Mode
        {
            /// <summary>
            /// Scaled lateral and height minimal precision, includes reflection
            /// </summary>
            Basic = 0,

            /// <summary>
            /// Unscaled lateral and height in meters, includes reflection
            /// </summary>
            Extended = 1
        }

        public SectionTextWriter(string fileName, Mode mode)
        {
            FileName = fileName;
            WriterMode = mode;
        }

        /// <summary>
        /// The output filename
        /// </summary>
        public string FileName { get; }

        /// <summary>
        /// The writer mode to be used
        /// </summary>
        public Mode WriterMode { get; }

        /// <summary>
        /// Write the scan section to file
        /// </summary>
        /// <param name="section"></param>
        /// <param name="trackName"></param>
        /// <param name="points"></param>
        /// <param name="ct">cancel the writing process</param>
        /// <returns>Number of written lines</returns>
        public async Task<long> WriteSectionAsync(ScanSection section, string trackName, IEnumerable<ScanSectionPoint> points, CancellationToken ct)
        {
            if (ct.IsCancellationRequested)
            {
                return 0;
            }

            // Create overwrites an existing file, FileShare.None keeps others from opening it
            // while the points are written, and Asynchronous lets the awaited writes use
            // asynchronous file I/O.
            var options = new FileStreamOptions
            {
                Mode = FileMode.Create,
                Access = FileAccess.Write,
                Options = FileOptions.Asynchronous,
                Share = FileShare.None
            };
            var writer = new StreamWriter(FileName, options);
            long pointCount;
            // await using disposes the writer, which flushes its buffer and closes the file,
            // before the file may be deleted below.
            await using (writer)
            {
                await WriteHeaderAsync(writer, section, trackName).ConfigureAwait(false);
                // WriteScanDataAsync returns -1 when cancelled part way; the check below turns a
                // cancelled run into 0.
                pointCount = await WriteScanDataAsync(writer, points, ct).ConfigureAwait(false);
            }

            // A cancelled run, or one where no point passed the filter, deletes the file even
            // though the header was written, and returns 0.
            if (ct.IsCancellationRequested || pointCount == 0)
            {
                File.Delete(FileName);
                return 0;
            }

            return pointCount;
        }

        /// <summary>
        /// Write header section (without points, for testing only).
        /// </summary>
        /// <param name="section"></param>
        /// <param name="trackName"></param>
        public void WriteHeaderOnly(ScanSection section, string trackName)
        {
            // Unlike the async path, no [HEADER] or [SCANDATA] markers are added, and the file is
            // opened with StreamWriter defaults, which replace any existing file.
            var sb = new StringBuilder();
            AppendHeaderContent(sb, section, trackName);
            using var writer = new StreamWriter(FileName);
            writer.WriteLine(sb);
        }

        /// <summary>
        /// Writes all header lines.
        /// </summary>
        /// <param name="w"></param>
        /// <param name="s"></param>
        /// <param name="trackName"></param>
        /// <returns></returns>
        private static Task WriteHeaderAsync(StreamWriter w, ScanSection s, string trackName)
        {
            var sb = new StringBuilder();
            sb.AppendLine("[HEADER]");
            AppendHeaderContent(sb, s, trackName);
            // The blank line separates the header from the [SCANDATA] marker; point lines follow
            // directly after the marker.
            sb.AppendLine();
            sb.AppendLine("[SCANDATA]");
            return w.WriteAsync(sb);
        }

        /// <summary>
        /// Appends all header lines to sb.
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="s"></param>
        /// <param name="trackName"></param>
        private static void AppendHeaderContent(StringBuilder sb, ScanSection s, string trackName)
        {
            var t = s.Track;
            var ti = s.TrackInfo;
            // Time of writing in UTC, in the universal sortable pattern with a trailing Z.
            sb.AppendLine(KeyValuePair("DateTimeUTC", DateTimeOffset.UtcNow.ToString("u")));
            sb.AppendLine(KeyValuePair("AnalysisName", s.Analysis3DName));
            sb.AppendLine(KeyValuePair("TrackName", trackName));
            sb.AppendLine(KeyValuePair("ReferenceGauge", t.ReferenceGauge, unit: Unit.Meter));
            sb.AppendLine(KeyValuePair("CantBase", t.BaseCant, unit: Unit.Meter));
            sb.AppendLine(KeyValuePair("Chainage", ti.InternalStation, unit: Unit.Meter));
            // The file stores the full section length, twice the half thickness used to collect
            // the points.
            sb.AppendLine(KeyValuePair("SectionLength", s.HalfSectionThickness * 2, unit: Unit.Meter));
            sb.AppendLine(KeyValuePair("Gauge", ti.Gauge, unit: Unit.Meter));
            sb.AppendLine(KeyValuePair("Cant", ti.GetSignedCant(), unit: Unit.Meter));
            // Angles use six decimals instead of the default four, after conversion by the degree
            // unit's factor.
            sb.AppendLine(KeyValuePair("InclinationCw", ti.Inclination, unit: Unit.Degree, fmt: "F6"));
            // Reference rails are written as their ToString text, without a unit suffix.
            sb.AppendLine(KeyValuePair("HeightReferenceRail", ti.HeightReferenceRail.ToString()));
            sb.AppendLine(KeyValuePair("PositionReferenceRail", ti.PositionReferenceRail.ToString()));
            sb.AppendLine(KeyValuePair("LeftRail", ti.LeftRailAtInnerEdge));
            sb.AppendLine(KeyValuePair("TrackCenter", ti.TrackCenter));
            sb.AppendLine(KeyValuePair("RightRail", ti.RightRailAtInnerEdge));
            sb.AppendLine(KeyValuePair("AzimuthAngle", ti.BearingAngle, unit: Unit.Degree, fmt: "F6"));
            sb.AppendLine(KeyValuePair("VerticalAngle", ti.GradientAngle, unit:Unit.Degree,fmt:"F6"));
            sb.AppendLine(KeyValuePair("DirectionVector", ti.DirectionForward));
        }

        private static string KeyValuePair(string key, string value)
        {
            return key + "=" + value;
        }

        /// <summary>
        /// Produces key_symbol=value: the value is multiplied by the unit's conversion factor, then
        /// formatted with the invariant culture, so the decimal separator is always a point.
        /// </summary>
        private static string KeyValuePair(string key, double value, Unit unit = Unit.Meter, string fmt = "F4")
        {
            var sb = new StringBuilder(key);
            sb.Append('_');
            sb.Append(unit.Symbol());
            sb.Append('=');
            value *= unit.ConversionFactor();
            sb.Append(value.ToString(fmt, CultureInfo.InvariantCulture));
            return sb.ToString();
        }

        private static string KeyValuePair(string key, Vector3D v)
        {
            return KeyValuePair(key, v.X, v.Y, v.Z);
        }

        private static string KeyValuePair(string key, Point3D p)
        {
            return KeyValuePair(key, p.X, p.Y, p.Z);

        }

        /// <summary>
        /// Every vector and point is labelled with the _m suffix and written without unit
        /// conversion as three invariant F4 numbers separated by ';'. For example, (1.5, 2.25, 3)
        /// under TrackCenter gives TrackCenter_m=1.5000;2.2500;3.0000.
        /// </summary>
        private static string KeyValuePair(string key, double x, double y, double z)
        {
            var sb = new StringBuilder(key);
            sb.Append("_m=");
            sb.Append(x.ToString("F4", CultureInfo.InvariantCulture));
            sb.Append(';');
            sb.Append(y.ToString("F4", CultureInfo.InvariantCulture));
            sb.Append(';');
            sb.Append(z.ToString("F4", CultureInfo.InvariantCulture));
            return sb.ToString();
        }

        private ValueTask<long> WriteScanDataAsync(TextWriter w, IEnumerable<ScanSectionPoint> points, CancellationToken ct)
        {
            // Chooses the line formatter once per write; a mode outside the enum throws
            // NotSupportedException.
            return WriterMode switch
            {
                Mode.Basic => WriteScanDataAsync(w, points, FormatPointBasic, ct),
                Mode.Extended => WriteScanDataAsync(w, points, FormatPointExtended, ct),
                _ => throw new NotSupportedException(WriterMode.ToString())
            };
        }

        private static async ValueTask<long> WriteScanDataAsync(TextWriter w,
            IEnumerable<ScanSectionPoint> points,
            Action<StringBuilder, ScanSectionPoint> formatPointMethod,
            CancellationToken ct)
        {
            var filter = new ScanSectionPointFilter();
            long pointsWritten = 0;
            // Capacity is the flush threshold plus a small reserve, so the line that crosses the
            // threshold usually fits without growing the buffer; both sizes count characters, not
            // bytes.
            var sb = new StringBuilder(ReservedBufferSize + BufferFlushThreshold);
            foreach (var p in points)
            {
                if (ct.IsCancellationRequested)
                {
                    // Returns -1 without flushing the pending buffer; chunks already flushed stay
                    // in the file until the caller deletes it.
                    return -1;
                }

                // Points the filter rejects by lateral and height are neither written nor counted.
                if (!filter.Accept(p.Lateral, p.Height))
                {
                    continue;
                }

                formatPointMethod(sb, p);
                pointsWritten++;

                // Flush the StringBuilder to the file in larger chunks (4 MB threshold)
                // This reduces the number of write operations and improves performance
                if (sb.Length >= BufferFlushThreshold)
                {
                    await w.WriteAsync(sb, ct).ConfigureAwait(false);
                    sb.Clear();
                }
            }

            // Write remaining data in buffer
            if (sb.Length > 0)
            {
                // Writes the rest, which is below the threshold; the buffer is empty only when no
                // point was accepted or the last point triggered a flush.
                await w.WriteAsync(sb, ct).ConfigureAwait(false);
            }

            return pointsWritten;
        }

        /// <summary>
        /// Write format for basic writer mode
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="p"></param>
        private static void FormatPointBasic(StringBuilder sb, ScanSectionPoint p)
        {
            // Scales by 1000 and rounds with Math.Round's default to-even rule, so a scaled value
            // of exactly 2.5 becomes 2 and one of 3.5 becomes 4.
            var x = (int)Math.Round(p.Lateral * 1000);
            var y = (int)Math.Round(p.Height * 1000);        // scaled lower precision for smooth visualization
            sb.Append(x);     // lat
            sb.Append(';');
            sb.Append(y);     // height
            sb.Append(';');
            sb.Append(p.Reflection);
            sb.AppendLine();
        }

        /// <summary>
        /// Write format for extended writer mode
        /// Original values in meters with high precision used.
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="p"></param>
        private static void FormatPointExtended(StringBuilder sb, ScanSectionPoint p)
        {
            // The invariant number format keeps '.' as the decimal separator whatever the user's
            // culture is.
            var nfi = CultureInfo.InvariantCulture.NumberFormat;

            // Ten decimals keep values near full precision; for example, a lateral of 1.5 is
            // written as 1.5000000000.
            sb.Append(p.Lateral.ToString("F10", nfi));
            sb.Append(';');
            sb.Append(p.Height.ToString("F10", nfi));
            sb.Append(';');
            // Delta chainage is written only in this mode.
            sb.Append(p.DeltaChainage.ToString("F10", nfi));
            sb.Append(';');
            sb.Append(p.Reflection);
            sb.AppendLine();
        }
    }
}
