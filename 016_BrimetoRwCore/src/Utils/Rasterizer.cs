/*
 * Maps a double to the index of the fixed-width bin that contains it, and maps an index back to
 * that bin's bounds; bin i covers i·BinSize up to, but not including, (i+1)·BinSize.
 */
using System;

namespace Brimeto.Rw.Core.Utils
{
    /// <summary>
    /// converts doubles to bin indices and vice versa
    /// </summary>
    public class Rasterizer
    {
        /// <summary>
        /// creates a new rasters with given <paramref name="binSize"/>
        /// </summary>
        public Rasterizer(double binSize)
        {
            // Zero and negative sizes are rejected.
            if (binSize <= 0)
                throw new ArgumentOutOfRangeException();
            BinSize = binSize;
        }

        /// <summary>
        /// gets the bin size
        /// </summary>
        public double BinSize { get; }

        /// <summary>
        /// gets the bin corresponding to <paramref name="value"/>
        /// </summary>
        public int GetBinIndex(double value)
        {
            // Negative values and NaN take this branch; flooring sends −0.2 with size 1 to bin −1,
            // where truncation would give 0. The checked cast makes NaN, or a result beyond int
            // range, throw OverflowException.
            if (!(value >= 0))
            {
                return checked((int)Math.Floor(value / BinSize));
            }

            // now value >= 0
            return checked((int)(value / BinSize));
        }

        /// <summary>
        /// gets the lower value of the given <paramref name="bin"/>, inverse of <see cref="GetBinIndex"/>
        /// </summary>
        public double GetBinStartValue(int bin)
        {
            return bin * BinSize;
        }

        /// <summary>
        /// gets the upper (and non-inclusive) value of the given <paramref name="bin"/>, inverse of <see cref="GetBinIndex"/>
        /// </summary>
        public double GetBinEndValue(int bin)
        {
            return (bin + 1) * BinSize;
        }
    }
}
