/*
 * Fills the base twist table from a semicolon-separated file, with "#" comment lines and
 * double-quoted strings. Each row of exactly two fields is parsed as a station and a distance in
 * invariant culture and passed to AddLine in file order.
 */
using Brimeto.Rw.IO.CsvFiles;
using System.Globalization;
using System.IO;
namespace Brimeto.Rw.IO.Track
{
    /// <summary>
    /// Represents a twist table which is loaded from a semicolon separated file
    /// </summary>
    public class TwistTable : Core.Track.ItalyTwist.TwistTable
    {
        public TwistTable(string filename)
        {
            // FileMode.Open requires an existing file, which is closed after parsing. The Stream
            // constructor leaves its stream open for the caller.
            using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                _parse(stream);
            }
        }

        public TwistTable(Stream stream)
        {
            _parse(stream);
        }

        private void _parse(Stream stream)
        {
            var reader = new CsvStreamReader(stream)
            { CommentQualifier = "#", FieldSeparator = ';', StringDelimiter = '\"' };
            foreach (var row in reader.ReadCsvItems())
            {
                // Rows with any other field count are skipped silently, but a non-numeric value in
                // a two-field row throws FormatException.
                if (row.Length != 2)
                {
                    continue;
                }
                var station = double.Parse(row[0].Trim(), CultureInfo.InvariantCulture);
                var distance = double.Parse(row[1].Trim(), CultureInfo.InvariantCulture);
                AddLine(station, distance);
            }
        }
    }
}
