/*
 * Keeps the angle/raw-value rows of an inclination correction table in a list and gives the list
 * value equality instead of reference equality. Two tables are equal when each holds every row of
 * the other, compared by the row's own Equals. The == and != operators go through the same test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Units;

namespace Brimeto.Rw.Core.Devices.Trolleys.Sensors
{
    /// <summary>
    /// Represents a table of correction values for the inclination. 
    /// </summary>
    public sealed class InclinationCorrectionTable : List<ICTKeyValuePair>, IEquatable<InclinationCorrectionTable>
    {
        public override bool Equals(object obj)
        {
            // Any object that is not a table becomes null through "as", and the typed Equals
            // answers null with false.
            return Equals(obj as InclinationCorrectionTable);
        }

        public bool Equals(InclinationCorrectionTable p)
        {
            // If parameter is null return false:
            if (p is null)
            {
                return false;
            }

            // Optimization for a common success case.
            if (ReferenceEquals(this, p))
            {
                return true;
            }

            // If run-time types are not exactly the same, return false.
            if (GetType() != p.GetType())
            {
                return false;
            }

            // Return true if keys and values match:
            return !this.Except(p).Any() && !p.Except(this).Any();
        }

        public override int GetHashCode()
        {
            // XOR of the distinct row hashes does not depend on row order or repeated rows. The seed
            // gives an empty table the hash 0.
            return this.Distinct().Select(item => item.GetHashCode()).Aggregate(0, (total, nextCode) => total ^ nextCode);
        }

        /// <summary>
        /// Two null tables are equal; a null and a non-null table are not.
        /// </summary>
        public static bool operator ==(InclinationCorrectionTable lhs, InclinationCorrectionTable rhs)
        {
            // Check for null on left side.
            if (lhs is null)
            {
                if (rhs is null)
                {
                    // null == null = true.
                    return true;
                }

                // Only the left side is null.
                return false;
            }
            // Equals handles case of null on right side.
            return lhs.Equals(rhs);
        }

        public static bool operator !=(InclinationCorrectionTable lhs, InclinationCorrectionTable rhs) => !(lhs == rhs);
        
    }
}
