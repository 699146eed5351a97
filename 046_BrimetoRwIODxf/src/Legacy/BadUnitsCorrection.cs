/*
 * Rewrites a DXF text file in place so that its $INSUNITS header value becomes 6, the DXF code for
 * metres. Only that one value line changes; coordinates are not rescaled. It returns true when the
 * file already used metres or was rewritten. It returns false when the header is missing, has an
 * unexpected layout, cannot be parsed, or any exception occurs.
 */
using System;
using System.Globalization;
using System.IO;

namespace Brimeto.Rw.IO.Dxf.Legacy
{
    public static class BadUnitsCorrection
    {
        private const int InsUnitsMeters = 6;

        public static bool ConvertAnyUnitToMeters(string filename)
        {
            try
            {
                string[] lines = File.ReadAllLines(filename);
                int i = IndexOf(lines, "$INSUNITS");
                // The DXF layout expected is: variable name line, group code line containing "70",
                // then the value line. Anything else leaves the file untouched.
                if (i < 0 || i + 2 >= lines.Length || !lines[i + 1].Contains("70"))
                {
                    return false;
                }

                if (!int.TryParse(lines[i + 2], NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out int insUnits))
                {
                    return false;
                }

                // A file that is already in metres is not rewritten.
                if (insUnits == InsUnitsMeters)
                {
                    return true;
                }

                // The value line is replaced with the code 6 after five spaces, and the whole file
                // is written back.
                lines[i + 2] = "     " + InsUnitsMeters;
                File.WriteAllLines(filename, lines);

                return true;
            }
            catch (Exception)
            {
                // Every exception, including a failed read or write, is reported only as false.
                return false;
            }
        }

        private static int IndexOf(string[] lines, string str)
        {
            for (int i = 0; i < lines.Length; i++)
            {
                // Only the first line starting with the name matters, compared case-insensitively.
                // A line with leading spaces before the name is not matched.
                if (lines[i].StartsWith(str, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
