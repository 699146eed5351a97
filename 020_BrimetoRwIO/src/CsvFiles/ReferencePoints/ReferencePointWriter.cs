/*
 * Writes reference points as rows of name, X, Y, Z and code. Coordinates are formatted with the
 * invariant culture, so the decimal separator is a point whatever the machine's settings are.
 */
using System;
using System.Globalization;

namespace Brimeto.Rw.IO.CsvFiles.ReferencePoints
{
    public class ReferencePointWriter : CsvStreamWriter<ReferencePoint>
    {
        public ReferencePointWriter(System.IO.Stream stream) : base(stream) { }
        public ReferencePointWriter(string filename) : base(filename) { }

        /// <summary>
        /// A null item throws ArgumentNullException. An item whose Code is empty still produces
        /// five cells, the last one empty.
        /// </summary>
        protected override string[] ToColumns(ReferencePoint item) {
            if (item == null) { throw new ArgumentNullException(); }
            if (item.Code != null) {
                return new[] {
                    item.Id,
                    item.Point.X.ToString(CultureInfo.InvariantCulture),
                    item.Point.Y.ToString(CultureInfo.InvariantCulture),
                    item.Point.Z.ToString(CultureInfo.InvariantCulture),
                    item.Code
                };
            }
            return new[] {
                item.Id,
                item.Point.X.ToString(CultureInfo.InvariantCulture),
                item.Point.Y.ToString(CultureInfo.InvariantCulture),
                item.Point.Z.ToString(CultureInfo.InvariantCulture)
            };
        }
    }

}
