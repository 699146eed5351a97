/*
 * Writes PTS point clouds in ASCII. The constructor writes the announced point count as the first
 * line. Each WriteScanPoint call then appends X, Y and Z with four decimals and a signed
 * intensity, and counts the point for Progress. Nothing compares the announced count with the
 * points actually written.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Brimeto.Rw.IO.CsvFiles.PtsScanPoints
{
    public sealed class PtsWriter : StreamWriter
    {
        public const string Extension = ".pts";

        public PtsWriter(string path, long totalCount) : base(path, false, Encoding.ASCII) {
            TotalCount = totalCount;
            WriteLine(totalCount);
        }
        public PtsWriter(Stream stream, long totalCount) : base(stream, Encoding.ASCII) {
            TotalCount = totalCount;
            WriteLine(totalCount);
        }

        /// <summary>
        /// Overriding FormatProvider sends all inherited number formatting through _nf, including
        /// the header count. C# runs field initialisers before the base constructor, so _nf is
        /// ready by then.
        /// </summary>
        public override IFormatProvider FormatProvider => _nf;

        public long TotalCount { get; }
        public long Count      { get; private set; }
        public int Progress    => (int)(100.0 * Count / TotalCount);

        private const char Separator          = ' ';
        private const int  NumberDecimalDigits = 4;

        /// <summary>
        /// A new NumberFormatInfo has invariant-style defaults with a point as the decimal
        /// separator. "F" then uses four digits, so 12.345678 becomes "12.3457".
        /// </summary>
        private readonly NumberFormatInfo _nf = new NumberFormatInfo {
            NumberDecimalDigits = NumberDecimalDigits
        };

        public void WriteScanPoint(double x, double y, double z, float intensity) {
            // This reverses the reader's mapping, truncating toward zero: 0.75 gives 3072 - 2048 =
            // 1024, and 1.0 gives 2048.
            var v = (int)(intensity * 4096) - 2048;
            Write(x.ToString("F", _nf));
            Write(Separator);
            Write(y.ToString("F", _nf));
            Write(Separator);
            Write(z.ToString("F", _nf));
            Write(Separator);
            WriteLine(v.ToString(_nf));
            Count += 1;
        }

        public void WriteScanPoint(double x, double y, double z, ushort reflection) {
            // Keeps the top 12 bits of the 16-bit value and centres them: 0 gives -2048, 32768
            // gives 0 and 65535 gives 2047.
            var v = (reflection >> 4) - 2048;
            Write(x.ToString("F", _nf));
            Write(Separator);
            Write(y.ToString("F", _nf));
            Write(Separator);
            Write(z.ToString("F", _nf));
            Write(Separator);
            WriteLine(v.ToString(_nf));
            Count += 1;
        }

        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
        }

    }

}
