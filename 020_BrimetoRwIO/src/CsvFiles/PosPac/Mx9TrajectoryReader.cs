/*
 * Reads tab-separated trajectory exports with invariant number formatting, skipping one header
 * line before the first record. Each row gives time from column 0, roll in degrees from column 12,
 * and easting, northing and elevation from columns 13 to 15. Roll is converted to radians before
 * the sample is built. ReadItems passes the samples through FilterMinDistance, keyed on their 3D
 * position.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.Utils;

namespace Brimeto.Rw.IO.CsvFiles.PosPac
{
    public sealed class Mx9TrajectoryReader : CsvStreamReader<Mx9TrajectoryItem>
    {
        public Mx9TrajectoryReader(Stream stream) : base(stream) {
            Initialize();
        }
        public Mx9TrajectoryReader(string filename) : base(filename) {
            Initialize();
        }

        private void Initialize() {
            FieldSeparator = '\t';
            NumberFormatInfo = NumberFormatInfo.InvariantInfo;
            // Discards the first line as a header; this must run before any item is read.
            ReadLine();
        }

        protected override Mx9TrajectoryItem ParseFields(IList<string> fields) {
            if (fields == null) { throw new ArgumentNullException(); }
            // At least 16 fields are needed, because elevation sits at index 15. A shorter row
            // throws, with the row rejoined by tabs in the message.
            if (fields.Count <= IndexElevation) {
                throw new InvalidDataException(string.Join("\t", fields));
            }
            var nf = NumberFormatInfo;
            var ns = NumberStyles.Float;

            // Any field that fails to parse throws with the whole row. The chained checks stop at
            // the first failure.
            if(!double.TryParse(fields[IndexTime], ns, nf, out var time)
            || !double.TryParse(fields[IndexRoll], ns, nf, out var rollDeg)
            || !double.TryParse(fields[IndexEasting], ns, nf, out var easting)
            || !double.TryParse(fields[IndexNorthing], ns, nf, out var northing)
            || !double.TryParse(fields[IndexElevation], ns, nf, out var elevation))
                throw new InvalidDataException(string.Join("\t", fields));
            
            // Converts degrees to radians; for example, 1.5° gives about 0.02618 rad.
            var roll = Angle.FromDeg(rollDeg).Rad;

            return new Mx9TrajectoryItem(time, easting, northing, elevation, roll);
        }

        public IEnumerable<Mx9TrajectoryItem> ReadItems(double minDistance) {
            return this.ReadCsvItems().FilterMinDistance(f => f.Point, minDistance);
        }


        // indices
        private const int IndexTime      = 0;
        private const int IndexRoll      = 12;
        private const int IndexEasting   = 13;
        private const int IndexNorthing  = 14;
        private const int IndexElevation = 15;
    }
}
