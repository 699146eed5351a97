/*
 * Reads PTS point clouds: the first line holds the point count, then each line holds X, Y, Z and
 * an integer intensity for one point. The constructor consumes the header, so enumeration starts
 * at the first point line. EnumerateAllScanPoints parses lazily as the caller iterates and counts
 * the points, which lets Progress compare the count so far with the header's total.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Utils;

namespace Brimeto.Rw.IO.CsvFiles.PtsScanPoints
{
    public sealed class PtsReader : StreamReader
    {
        public const string Extension = ".pts";

        public PtsReader(Stream stream) : base(stream) {
            TotalCount = ReadHeader();
        }
        public PtsReader(string path) : base(path) {
            try {
                TotalCount = ReadHeader();
            } catch {
                Dispose();
                throw;
            }
        }

        public long TotalCount { get; }
        public long Count { get; private set; }
        /// <summary>
        /// Gives the truncated percentage of the header total yielded so far; for example, 250 of
        /// 1000 points gives 25.
        /// </summary>
        public int Progress => (int)(100.0 * Count / TotalCount);

        private const char Separator = ' ';

        public IEnumerable<ScanPoint3D> EnumerateAllScanPoints() {
            var nf = NumberFormatInfo.InvariantInfo;
            // Exactly four fields must remain after splitting, so a blank line also throws.
            while (ReadLine() is string line) {
                var l = line.SplitAndSkipEmpty(Separator);
                if (l.Count != 4) {
                    throw new InvalidDataException("PTS format has 4 space separated columns (X Y Z Intensity), but got '" + line + "'");
                }
                var x = double.Parse(l[0], NumberStyles.Float, nf);
                var y = double.Parse(l[1], NumberStyles.Float, nf);
                var z = double.Parse(l[2], NumberStyles.Float, nf);
                // Shifts the signed range [-2048, 2048] onto [0, 1]: -2048 gives 0, 0 gives 0.5
                // and 2048 gives 1. Anything outside that range throws.
                var intensity = (int.Parse(l[3], nf) + 2048) / 4096.0f;
                if (intensity < 0 || intensity > 1) {
                    throw new InvalidDataException(string.Format("PTS intensity range is [-2048:+2048], but got '" + l[3] + "'"));
                }
                // The point is counted before it is yielded, so Progress already includes the
                // point the caller is holding.
                Count++;
                yield return new ScanPoint3D(x, y, z, (float)intensity);
            }
        }

        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
        }

        private long ReadHeader() {
            var tn = ReadLine();
            if (string.IsNullOrEmpty(tn)) {
                throw new InvalidOperationException("no header - empty file?");
            }
            // NumberStyles.Integer allows surrounding whitespace and a sign, but no group
            // separators or decimals.
            return long.Parse(tn, NumberStyles.Integer, NumberFormatInfo.InvariantInfo);
        }

    }

}
