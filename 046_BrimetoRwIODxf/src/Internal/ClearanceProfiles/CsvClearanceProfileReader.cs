/*
 * Reads a two-column point list for a clearance profile. Lines starting with '#' are skipped. The
 * separator is detected from the first non-comment line and then reused for every later line.
 * Commas left in values are read as decimal points. Any malformed line aborts the read, and the
 * parsed points are passed with the filename to StraightLinesClearanceProfile.Create.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Brimeto.Rw.Core.ClearanceProfiles;

namespace Brimeto.Rw.IO.Dxf.Internal.ClearanceProfiles
{
    /// <summary>
    /// reads a comma separated value file with lines defining the points of a clearance profile
    /// comment lines begin with a '#'
    /// </summary>
    internal class CsvClearanceProfileReader : ClearanceProfileReader
    {
        private const string Comment = "#";
        private const int Columns = 2;

        public override string FileFilter => "Comma Separated File|*.csv";

        public override string Extension => ".csv";

        public override IClearanceProfile ReadFromFile(string filename)
        {
            var segments = new List<double[]>();
            using (var reader = new StreamReader(filename))
            {
                string? line;
                // '?' marks that no separator has been chosen yet.
                char separator = '?';
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith(Comment, true, CultureInfo.InvariantCulture))
                    {
                        continue;
                    }

                    // Detection runs only once, so a file cannot change separators partway
                    // through.
                    if (separator == '?')
                    {
                        separator = DetectSeparator(line);
                    }
                    var parts = line.Split(separator);
                    // With the separator fixed, every line must split into exactly two parts. An
                    // empty line splits into one part and throws.
                    if (parts.Length != Columns)
                    {
                        throw new InvalidDataException(
                            $"Invalid number of columns {parts.Length} for separator '{separator}' in line '{line}', expected {Columns} columns.");
                    }

                    // The replacement happens after splitting, so "1,5;2,5" split on ';' becomes
                    // 1.5 and 2.5.
                    for (int i = 0; i < parts.Length; i++)
                    {
                        // user may use comma as decimal separator
                        parts[i] = parts[i].Replace(',', '.');
                    }

                    var values = new double[Columns];
                    // A point is kept only when both values parse; any other outcome throws.
                    if (double.TryParse(parts[0], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out values[0])
                     && double.TryParse(parts[1], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out values[1]))
                    {
                        segments.Add(values);
                    }
                    else
                    {
                        throw new InvalidDataException(
                            $"Failed to parse floating point numbers with separator '{separator}' from line '{line}'");
                    }
                }
            }

            return StraightLinesClearanceProfile.Create(filename, segments);
        }

        private static char DetectSeparator(string line)
        {
            // The order matters: the first separator that splits the line into exactly two parts
            // wins. For "1,5 2,5", tab and ';' give one part, ',' gives three, and space gives
            // two, so space is chosen.
            var separators = new[]
            {
                '\t',';',',',' ', 
            };
            foreach (var separator in separators)
            {
                var parts = line.Split(separator);
                if (parts.Length == Columns)
                {
                    return separator;
                }
            }
            // Thrown when no candidate gives two columns, for example for a line with three
            // values.
            throw new InvalidOperationException("Could not find any valid separator ["+ string.Join("|", separators)+ $"] in line '{line}'");
        }
    }
}
