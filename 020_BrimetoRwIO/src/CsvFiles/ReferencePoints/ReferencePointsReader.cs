/*
 * Reads reference points from delimited text in which each row holds a name, three coordinates and
 * an optional code. The static helpers run every row through ParseFields and collect the points
 * into a dictionary keyed by the trimmed name, dropping the codes. The instance constructors set
 * "#" as the comment marker and then let the base reader guess the separator and number format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.IO.CsvFiles.ReferencePoints
{
    public class ReferencePointsReader : CsvStreamReader<ReferencePoint>
    {
        public static Dictionary<string, Point3D> ReadReferencePoints(string filename) {
            using (var fs = File.OpenRead(filename)) {
                return ReadReferencePoints(fs);
            }
        }
        public static Dictionary<string, Point3D> ReadReferencePoints(Stream stream) {
            var dict = new Dictionary<string, Point3D>();
            using (var r = new ReferencePointsReader(stream)) {
                foreach (var p in r.ReadCsvItems()) {
                    // The dictionary compares keys ordinally and case-sensitively, so "P1" and
                    // "p1" are different points. A repeated name aborts the whole read.
                    if (dict.ContainsKey(p.Id)) {
                        throw new InvalidDataException("Duplicate reference point name '" + p.Id + "'");
                    } else {
                        dict.Add(p.Id, p.Point);
                    }
                }
            }
            return dict;
        }

        public ReferencePointsReader(Stream stream) : base(stream) {
            CommentQualifier = "#";
            GuessFieldSeparatorAndNumberFormat();
        }

        public ReferencePointsReader(string filename) : base(filename) {
            CommentQualifier = "#";
            GuessFieldSeparatorAndNumberFormat();
        }

        protected override ReferencePoint ParseFields(IList<string> fields) {
            if (fields == null) { throw new ArgumentNullException(); }
            var n = fields.Count;
            // Four columns are the minimum. A fifth column is taken as the code, and any further
            // columns are ignored.
            if (n < 4) {
                throw new InvalidDataException($"ReferencePointsReader requires 4 columns but found {n}: [{string.Join(FieldSeparator.ToString(), fields.ToArray())}]");
            }
            var id = fields[0];
            // Columns two to four become X, Y and Z in that order, parsed with the guessed number
            // format. A malformed number throws a FormatException from double.Parse.
            var l = double.Parse(fields[1], NumberFormatInfo);
            var r = double.Parse(fields[2], NumberFormatInfo);
            var a = double.Parse(fields[3], NumberFormatInfo);
            var code = n > 4 ? fields[4] : string.Empty;
            return new ReferencePoint(id, new Point3D(l, r, a), code);
        }
    }
}
