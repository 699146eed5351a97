/*
 * Loads a per-scan-line timestamp file into memory in one pass. The first line gives the constant
 * spacing between points, the second must be a fixed header, and every remaining line is the time
 * of one line's first point. The parsed values feed GetTimestampIterator, which pairs one line's
 * start time with that spacing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Brimeto.Rw.Plugins.CaldeBex.Internal
{
    /// <summary>
    /// Represents a scans timestamps file.
    /// One entry for each scanline with a timestamp for its first point.
    /// The spacing between points in a line is constant. This value is stored
    /// once in the file.
    /// Parsing is streamlined, i.e. lines are read in and instantly parsed.
    /// No data residue.
    /// </summary>
    internal class ScanLineTimeStamps
    {
        readonly double[] _timestamps;
        /// <summary>
        /// Stays NaN only until the constructor's first parse; a successfully constructed object
        /// always holds a parsed value.
        /// </summary>
        double _timeBetweenPoints = double.NaN;

        /// <summary>
        /// As far as I know, all points in a line have same time spacing
        /// </summary>
        public double TimeBetweenPoints
        {
            get => _timeBetweenPoints;
            private set => _timeBetweenPoints = value;
        }

        /// <summary>
        /// Number of scan lines existing in this structure.
        /// </summary>
        public int ScanLines { get => _timestamps.Length; }

        readonly string _filename;

        /// <summary>
        /// Initializes this structure by loading its data from file.
        /// </summary>
        public ScanLineTimeStamps(string filename)
        {
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException(filename);
            }
            // Stored before parsing starts so that every parse error message can name the file.
            _filename = filename;
            using (var reader = new StreamReader(filename))
            {
                // The order is fixed: spacing line, then header, then timestamps; anything else
                // throws InvalidDataException and no object is created.
                TimeBetweenPoints = ParseTimeBetweenPoints(reader.ReadLine());
                var line = reader.ReadLine();
                if (line != "time_of_first_point_of_each_column :")
                {
                    throw new InvalidDataException($"unexpected header: '{line}'");
                }
                _timestamps = ParseTimestamps(reader);
            }
        }

        /// <summary>
        /// Creates a scan point timestamp iterator for a given scanline of this structure
        /// </summary>
        public ScanLineTimeStampIterator GetTimestampIterator(long scanLine)
        {
            // Valid indices run from 0 to ScanLines - 1; when the file has no timestamp lines,
            // every index throws.
            if (scanLine < 0 || scanLine >= ScanLines)
            {
                throw new ArgumentOutOfRangeException($"scanline index {scanLine} out of range [0:{ScanLines - 1}]");
            }
            return new ScanLineTimeStampIterator(_timestamps[scanLine], TimeBetweenPoints);
        }

        /// <summary>
        /// A null line (empty file) or an empty line throws. Otherwise the line must split on ':'
        /// into exactly two parts, and the right part must be an invariant-culture number, with
        /// surrounding spaces allowed; for example, "x : 0.000040" gives 0.00004.
        /// </summary>
        double ParseTimeBetweenPoints(string line)
        {
            //time of first_point_of_each_column : 0.000040
            if (string.IsNullOrEmpty(line))
            {
                throw new InvalidDataException($"'{_filename}' Failed to parse time between points in '{line}' (empty)");
            }
            var words = line.Split(':');
            if (words.Length != 2)
            {
                throw new InvalidDataException($"'{_filename}' Failed to parse time between points in '{line}' (bad split)");
            }

            if (double.TryParse(words[1], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var floatValue))
            {
                return floatValue;
            }
            throw new InvalidDataException($"'{_filename}' Failed to parse time between points in '{line}' (bad float format)");
        }

        /// <summary>
        /// Reads to the end of the stream; each line becomes one scan line's first-point time in
        /// seconds, in file order, and a single unparsable line aborts the whole load.
        /// </summary>
        double[] ParseTimestamps(StreamReader reader)
        {
            var timestampList = new List<double>();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                var timestamp = ParseSingleTimestamp(line);
                timestampList.Add(timestamp);
            }
            return timestampList.ToArray();
        }

        double ParseSingleTimestamp(string line)
        {
            if (double.TryParse(line, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var floatValue))
            {
                return floatValue;
            }
            throw new InvalidDataException($"'{_filename}' Failed to parse time stamp in line '{line}' (bad float format)");
        }
    }
}
