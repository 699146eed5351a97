/*
 * Converts RecTrackData to and from a sectioned text format: a [Header] section of 'key = value'
 * lines and a [TrackData] section of ';'-separated rows, one per RecTrackDataRow. Writing is
 * static and orders rows by chainage; parsing is an instance method that hands each line to a line
 * handler, which switches on the section most recently seen and keeps that section and the format
 * version in fields. After the last line, parsing checks that a section and a version were seen
 * and that the version is not newer than the current one, validates header values and point count,
 * then sorts the rows.
 */
namespace Brimeto.Rw.IO.GedoRecTrackData
{
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    internal class RecTrackDataSerializer
    {
        internal const string CommentPrefix = "#";

        internal const char ColumnSeparator = ';';

        private static readonly CultureInfo Culture = CultureInfo.InvariantCulture;

        private static readonly Encoding Encoding = Encoding.UTF8;

        private static readonly string ColumnSeparatorString = ColumnSeparator.ToString();

        /// <summary>
        /// The key is a run of non-space characters and the value is everything after the '=' and
        /// its surrounding spaces, so 'Name = North line' gives key 'Name' and value 'North line'.
        /// </summary>
        private static readonly Regex KeyValueRegex = new Regex(@"\s*(?<key>\S+)\s*=\s*(?<value>.+)");

        private const string HeaderRegion = "[Header]";
        private const string FormatVersionKey = "FormatVersion";
        private const string ReferenceGaugeKey = "ReferenceGauge";
        private const string CantBaseKey = "CantBase";
        private const string NameKey = "Name";

        private const string TrackDataRegion = "[TrackData]";

        /// <summary>
        /// Both Write and Validate require at least this many rows.
        /// </summary>
        private const int MinimumNumberOfDataPoints = 2;

        private enum ParserRegion
        {
            Unknown,
            Header,
            TrackData
        }

        /// <summary>
        /// Parse state carried from line to line; a fresh instance starts at Unknown with no
        /// version, and a second Parse on the same instance starts from whatever the first one left
        /// behind.
        /// </summary>
        private ParserRegion _region;

        private System.Version _formatVersion;

        /// <summary>
        /// Refusing fewer than two rows means every written file passes the point-count check when
        /// parsed. The version is written with only its first two components, the name line is left
        /// out when empty, and the writer is flushed but not disposed, so the caller's stream stays
        /// open.
        /// </summary>
        internal static void Write(Stream stream, RecTrackData gtd)
        {
            if (gtd.Data.Count < MinimumNumberOfDataPoints)
                throw new System.InvalidOperationException("Not enough track data");

            StreamWriter sw = new StreamWriter(stream, Encoding);

            sw.WriteLine(HeaderRegion);
            WriteKeyValuePair(sw, FormatVersionKey, RecTrackData.CurrentFormatVersion.ToString(2));
            if (!string.IsNullOrEmpty(gtd.Name))
                WriteKeyValuePair(sw, NameKey, gtd.Name);
            WriteKeyValuePair(sw, ReferenceGaugeKey, gtd.ReferenceGauge);
            WriteKeyValuePair(sw, CantBaseKey, gtd.CantBase);

            sw.WriteLine(TrackDataRegion);
            // OrderBy is stable, so rows sharing a chainage keep their list order.
            foreach (RecTrackDataRow row in gtd.Data.OrderBy(o => o.Chainage))
                WriteTrackDataRow(sw, row);

            sw.Flush();
        }

        private static void WriteKeyValuePair(TextWriter w, string key, string value)
        {
            w.WriteLine(string.Format(Culture, "{0} = {1}", key, value));
        }

        private static void WriteKeyValuePair(TextWriter w, string key, double value)
        {
            // The invariant culture keeps '.' as decimal separator, matching the double.Parse
            // calls in ParseHeader.
            WriteKeyValuePair(w, key, value.ToString(Culture));
        }

        private static void WriteTrackDataRow(TextWriter w, RecTrackDataRow row)
        {
            var line = new[]
            {
                row.PointNumber, 
                row.Code,
                row.TrackCenterEasting.ToString(Culture), 
                row.TrackCenterNorthing.ToString(Culture), 
                row.TrackCenterElevation.ToString(Culture),
                row.Gauge.ToString(Culture), 
                row.InclinationCcw.ToString(Culture), 
                row.Chainage.ToString(Culture), 
                row.HeightReferenceRail.ToString(),
                row.PositionReferenceRail.ToString()
            };
            w.WriteLine(string.Join(ColumnSeparatorString, line));
        }

        /// <summary>
        /// Every line is read before any file-level check, so a missing version is reported only
        /// after all track rows were parsed; errors from the row constructor surface as
        /// ArgumentException rather than InvalidDataException.
        /// </summary>
        internal RecTrackData Parse(Stream stream)
        {
            RecTrackData gtd = new RecTrackData();

            StreamReader sr = new StreamReader(stream, Encoding);
            string line;

            while ((line = sr.ReadLine()) != null)
                Parse(line, gtd);

            // Unknown here means no section line was ever seen, which covers an empty file as well
            // as one holding only comments and blank lines.
            if (_region == ParserRegion.Unknown)
                throw new InvalidDataException("Empty file");
            if (_formatVersion == null)
                throw new InvalidDataException("Invalid file format, no version found");
            // Older and equal versions are accepted; only a newer one is refused.
            if (_formatVersion > RecTrackData.CurrentFormatVersion)
                throw new System.NotSupportedException("File format version " + _formatVersion + " not yet supported (upgrade required)");

            Validate(gtd);
            // Sorting uses the rows' chainage comparison.
            gtd.Data.Sort();

            return gtd;
        }

        private void Parse(string line, RecTrackData gtd)
        {
            if (string.IsNullOrEmpty(line))
                return;
            if (line.StartsWith(CommentPrefix)) // skip comments
                return;

            // Section lines must match exactly, so '[header]' or '[Header] ' with a trailing space
            // is handled as content of the current section.
            if (TryParseRegion(line))
                return;

            switch (_region)
            {
                case ParserRegion.Header:
                    ParseHeader(line, gtd);
                    break;
                case ParserRegion.TrackData:
                    ParseTrackData(line, gtd);
                    break;
                // Any content before the first section line is an error.
                case ParserRegion.Unknown:
                    throw new InvalidDataException("Invalid file format at line: '" + line + "'");
                default:
                    throw new InvalidDataException("New file format is not yet supported (update required)");
            }
        }

        private bool TryParseRegion(string line)
        {
            if (line.Equals(HeaderRegion))
            {
                _region = ParserRegion.Header;
                return true;
            }

            if (line.Equals(TrackDataRegion))
            {
                _region = ParserRegion.TrackData;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unknown keys throw and a repeated key overwrites the earlier value; a FormatVersion text
        /// that System.Version cannot parse lets its exception propagate.
        /// </summary>
        private void ParseHeader(string line, RecTrackData gtd)
        {
            Match m = KeyValueRegex.Match(line);
            if (!m.Success)
                throw new InvalidDataException("[Header] failed to parse 'key=value' pair at line: '" + line + "'");

            Group key = m.Groups["key"];
            Group value = m.Groups["value"];
            if (key == null || !key.Success || value == null || !value.Success)
                throw new InvalidDataException("[Header] regex failed at line: '" + line + "'");

            string k = key.Value;
            string v = value.Value;

            switch (k)
            {
                case FormatVersionKey:
                    _formatVersion = new System.Version(v);
                    break;
                case ReferenceGaugeKey:
                    gtd.ReferenceGauge = double.Parse(v, Culture);
                    break;
                case CantBaseKey:
                    gtd.CantBase = double.Parse(v, Culture);
                    break;
                case NameKey:
                    gtd.Name = v;
                    break;
                default:
                    throw new InvalidDataException("[Header] unknown key '" + k + "'");
            }
        }

        /// <summary>
        /// Splits on ';' without quote handling and needs exactly ten columns, in the order
        /// WriteTrackDataRow writes them; the two rail sides are parsed ignoring case.
        /// </summary>
        private static void ParseTrackData(string line, RecTrackData gtd)
        {
            string[] args = line.Split(';');
            if (args.Length != 10)
                throw new InvalidDataException($"expected 10 columns, but found {args.Length} at line: '{line}'");

            string pointNumber = args[0];
            string code = args[1];
            double easting = double.Parse(args[2], Culture);
            double northing = double.Parse(args[3], Culture);
            double elevation = double.Parse(args[4], Culture);
            double gauge = double.Parse(args[5], Culture);
            double skew = double.Parse(args[6], Culture);
            double chainage = double.Parse(args[7], Culture);
            Core.Side heightReference = (Core.Side)System.Enum.Parse(typeof(Core.Side), args[8], true);
            Core.Side positionReference = (Core.Side)System.Enum.Parse(typeof(Core.Side), args[9], true);

            RecTrackDataRow row = new RecTrackDataRow(pointNumber, code, easting, northing, elevation, gauge, skew, chainage, heightReference, positionReference);
            gtd.Data.Add(row);
        }

        /// <summary>
        /// ReferenceGauge and CantBase must be numbers whose magnitude is at least 1e-10: 0 fails,
        /// while negative values pass.
        /// </summary>
        private static void Validate(RecTrackData trackData)
        {
            const double tolerance = 0.0000000001;

            double refGauge = trackData.ReferenceGauge;
            if (double.IsNaN(refGauge) || System.Math.Abs(refGauge) < tolerance)
                throw new InvalidDataException(string.Format(Culture, "Invalid or missing {0}: {1}", ReferenceGaugeKey, refGauge));

            double cantBase = trackData.CantBase;
            if (double.IsNaN(cantBase) || System.Math.Abs(cantBase) < tolerance)
                throw new InvalidDataException(string.Format(Culture, "Invalid or missing {0}: {1}", CantBaseKey, cantBase));

            if (trackData.Data.Count < MinimumNumberOfDataPoints)
                throw new InvalidDataException("Not enough track data");
        }
    }
}
