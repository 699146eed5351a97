/*
 * Holds a wagon's name and longitudinal dimensions, checks them once on construction and derives
 * the total wagon length from them.
 */
using System;
using System.Globalization;

using Brimeto.Rw.Core.Utils;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Wagon3D
{
    public class Wagon3DParameters
    {
        /// <summary>
        /// Three-value form: the bogie length is 0, so HasBogieLength is false.
        /// </summary>
        public Wagon3DParameters(string name, double bogieDistance, double throwLength)
            :this(name, bogieDistance, throwLength, 0)
        {

        }

        public Wagon3DParameters(string name, double bogieDistance, double throwLength, double bogieLength)
        {
            // The bogie distance must be positive, while throw and bogie length may be zero.
            if (bogieDistance <= 0)
                throw new ArgumentOutOfRangeException("bogieDistance", "bogieDistance <= 0");
            if (throwLength < 0)
                throw new ArgumentOutOfRangeException("throwLength", "throwLength < 0");
            if (bogieLength < 0)
                throw new ArgumentOutOfRangeException("bogieLength", "bogieLength < 0");
            // A blank name such as spaces also throws ArgumentNullException. The file name check
            // runs on the untrimmed name, and Name keeps the trimmed one.
            if (name == null || name.Trim().Length == 0)
                throw new ArgumentNullException("name");
            if (FileUtils.ContainsInvalidFileNameChars(name))
                throw new ArgumentException("invalid file name");

            this.BogieDistance = bogieDistance;
            this.BogieLength = bogieLength;
            this.Throw = throwLength;
            // Bogie distance plus one throw at each end, for example 10 + 2 × 2.5 = 15.
            this.WagonLength = bogieDistance + 2 * throwLength;
            this.Name = name.Trim();
        }

        public string Name { get; }

        public double BogieDistance { get; }
        /// <summary>
        /// The longitudinal length of the bogie's rigid base
        /// </summary>
        public double BogieLength { get; }
        public double Throw { get; }
        public double WagonLength { get; }


        public bool HasBogieLength
        {
            get { return BogieLength > 0; }
        }


        /// <summary>
        /// Draws the wagon as throw, bogie, distance, bogie, throw, with three decimals in the
        /// invariant culture, for example "W: |-2.500-o--10.000--o-2.500-|". BogieLength is added
        /// only when it is positive.
        /// </summary>
        public override string ToString()
        {
            if (this.HasBogieLength)
                return string.Format(
                    NumberFormatInfo.InvariantInfo,
                    "{0}: |-{1:F3}-o--{2:F3}--o-{1:F3}-| BogieLength={3:F3}",
                    Name, Throw, BogieDistance, BogieLength);

            return string.Format(NumberFormatInfo.InvariantInfo,
                "{0}: |-{1:F3}-o--{2:F3}--o-{1:F3}-|", Name, Throw, BogieDistance);
        }
    }
}
