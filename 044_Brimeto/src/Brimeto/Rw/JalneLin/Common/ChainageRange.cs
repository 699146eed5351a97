/*
 * Models a chainage interval and the tests run against it: whether a point lies inside, whether
 * one range contains another, and where two ranges overlap. Every constructor orders the two
 * bounds so ChainageStart holds the smaller, whatever order the caller passes, and widens both
 * ends by an optional extension. The public setters skip that step. A range whose ends lie within
 * 1e-7 of each other, such as the default one, counts as undefined, and Overlapping returns such a
 * range to signal no overlap.
 */
using System;
namespace Brimeto.Rw.JalneLin.Common
{
    /// <summary>
    /// Represents a range of chainages
    /// </summary>
    /// <remarks>
    /// The ChainageStart has not to be the minimum value.
    /// If it is about a backwards alignment, the ChainageStart is greater than the ChainageEnd.
    /// </remarks>
    public class ChainageRange
    {
        /// <summary>
        /// Both ends at double.MinValue give a zero-length range, which IsDefined reports as
        /// undefined.
        /// </summary>
        public ChainageRange() : this(double.MinValue, double.MinValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ChainageRange class.
        /// </summary>
        /// <param name="start">The start chainage.</param>
        /// <param name="end">The end chainage.</param>
        public ChainageRange(double start, double end) : this(start, end, 0.0)
        {
        }
        /// <summary>
        /// Initializes a new instance of the ChainageRange class.
        /// </summary>
        /// <param name="start">The start chainage of the range.</param>
        /// <param name="end">The end chainage of the range.</param>
        /// <param name="extension">Extends the area by extension at the start and the end.</param>
        public ChainageRange(double start, double end, double extension)
        {
            // Example: (10, 20, 0.5) and (20, 10, 0.5) both give 9.5 to 20.5; equal bounds take
            // the else branch with the same result.
            if (start < end)
            {
                ChainageStart = start - extension;
                ChainageEnd = end + extension;
            }
            else
            {
                ChainageStart = end - extension;
                ChainageEnd = start + extension;
            }

            return;

        }
        /// <summary>
        /// Initializes a new instance of the ChainageRange class.
        /// </summary>
        /// <param name="range">The chainage range to be copied.</param>
        public ChainageRange(ChainageRange range) : this(range, 0.0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ChainageRange class, based on another, with extended chainage.
        /// </summary>
        /// <param name="range">The chainage range to be copied.</param>
        /// <param name="extension">The absolute value by which the chainage will be extended in both directions.</param>
        public ChainageRange(ChainageRange range, double extension)
        {
            // Normalizes again, so a source whose bounds were reversed through the setters is
            // copied in ascending order.
            if (range.ChainageStart < range.ChainageEnd)
            {
                ChainageStart = range.ChainageStart - extension;
                ChainageEnd = range.ChainageEnd + extension;
            }
            else
            {
                ChainageStart = range.ChainageEnd - extension;
                ChainageEnd = range.ChainageStart + extension;
            }

            return;
        }

        /// <summary>
        /// A zero-length range contains no chainage, not even its own bound; a NaN chainage passes
        /// Compare because both of its comparisons are false.
        /// </summary>
        public bool InsideRange(double chainage)
        {
            return IsDefined && Compare(chainage) == 0;
        }

        /// <summary>
        /// Calculate an overlapping area between two ChainageRange.
        /// </summary>
        /// <param name="otherRange">The other area to calculate the overlapping.</param>
        /// <returns>An overlapping area.</returns>
        /// <remarks>If no overlapping exists a ChainageRange is returned 
        /// with a ChainageStart = double.MinValue and ChainageEnd = double.MinValue</remarks>
        public ChainageRange Overlapping(ChainageRange otherRange)
        {
            // Starts as the undefined sentinel, so returning it unchanged means no overlap;
            // callers test the result with IsDefined.
            ChainageRange result = new ChainageRange(Double.MinValue, Double.MinValue);

            // Both ranges are taken as ascending, as the constructors make them; with equal starts
            // otherRange becomes the left one, which yields the same overlap.
            ChainageRange testLeft;
            ChainageRange testRight;

            // determine the the left and the right range
            if (ChainageStart < otherRange.ChainageStart)
            {
                testLeft = this;
                testRight = otherRange;
            }
            else
            {
                testLeft = otherRange;
                testRight = this;
            }

            // If the start of the right range is smaller than the end of the left range,
            // there is a overlapping.
            if (testRight.ChainageStart < testLeft.ChainageEnd)
            {
                // Determine the left point of the overlapping area
                result.ChainageStart = testRight.ChainageStart;

                // Determine the right point of the overlapping area
                result.ChainageEnd = (testLeft.ChainageEnd < testRight.ChainageEnd)
                    ? testLeft.ChainageEnd
                    : testRight.ChainageEnd;
            }

            // The strict test means ranges that only touch, such as 0 to 10 and 10 to 20, give no
            // overlap; 0 to 10 and 5 to 20 give 5 to 10.
            return result;
        }

        /// <summary>
        /// Test if otherArea is contained in the current ChainageRange
        /// </summary>
        /// <param name="otherArea">The other ChainageRange to test</param>
        /// <returns>Returns true, if otherArea is contained by the current ChainageRange</returns>
        public bool Contains(ChainageRange otherArea)
        {
            // Both bounds are inclusive, so a range contains itself and any range with equal
            // bounds.
            return (ChainageStart <= otherArea.ChainageStart && ChainageEnd >= otherArea.ChainageEnd);
        }

        public double  ChainageStart { get; set; }

        public double ChainageEnd { get; set; }

        /// <summary>
        /// Goes through the normalizing constructor, so the clone comes out ascending even if the
        /// setters reversed this range.
        /// </summary>
        public ChainageRange Clone()
        {
            return new ChainageRange(ChainageStart, ChainageEnd);
        }

        /// <summary>
        /// Uses DoubleValue's 1e-7 proximity, so ranges shorter than that count as undefined, not
        /// just exactly empty ones.
        /// </summary>
        public bool IsDefined => !DoubleValue.IsEqual(this.ChainageStart, this.ChainageEnd);

        /// <summary>
        /// Compares a chainage with the ChainageStart and ChainageEnd.
        /// </summary>
        /// <param name="chainage">The chainage value to compare.</param>
        /// <returns>-1 (chainage is smaller than ChainageStart), 0 (chainage is inside of ChainageStart and ChainageEnd)
        /// or +1 (chainage is greater than ChainageEnd)</returns>
        public int Compare(double chainage)
        {
            // Both bounds are inclusive; if the setters left ChainageStart above ChainageEnd, no
            // chainage ever returns 0.
            if (chainage < ChainageStart)
                return -1;
            else if (chainage > ChainageEnd)
                return 1;
            else
                return 0;
        }

    }
}
