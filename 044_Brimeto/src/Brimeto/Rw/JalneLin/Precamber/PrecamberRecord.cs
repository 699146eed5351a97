/*
 * Plain implementation of IPrecamberRecord that holds one bridge span's centre chainage, length
 * and midspan height, as used by PrecamberCalculator.
 */
using Brimeto.Rw.JalneLin.Interfaces;

namespace Brimeto.Rw.JalneLin.Precamber
{
    public class PrecamberRecord : IPrecamberRecord
    {
        /// <summary>
        /// Copies the three values out of any IPrecamberRecord. A null record throws when it is
        /// read.
        /// </summary>
        public PrecamberRecord(IPrecamberRecord record)
            : this(record.Chainage, record.Midspan, record.Length)
        {
        }

        public PrecamberRecord(double chainage, double midspan, double length)
        {
            Chainage = chainage;
            Midspan = midspan;
            Length = length;
        }

        #region IPrecamberRecord Members

        public double Chainage { get; set; }
        public double Length { get; set; }
        public double Midspan { get; set; }

        #endregion
    }
}
