/*
 * Base for synchronization items that can be flagged as duplicates within a log. CheckDuplication
 * must run before IsDuplicate is read. It compares this item only with later items in the given
 * array and sets the flag when one of them is less than 0.1 m away in odometer, repeats the same
 * code, or repeats the same chainage value. Codes come from synchronization points and chainage
 * point numbers alike, while chainage values come only from TrolleyChainageValue, so any other
 * subclass is rejected.
 */
using System;
using System.Linq;

namespace Brimeto.Rw.IO.Trolley.Items.Base
{
    /// <summary>
    ///     Base class of <see cref="ITrolleySynchronizationItem" />.
    /// </summary>
    public abstract class TrolleySynchronizationItemBase : TrolleyOdometerItemBase, ITrolleySynchronizationItem
    {
        /// <summary>
        /// Two synchronization items closer than this in odometer count as the same place.
        /// </summary>
        private const double MinimumOdometerDistance = 0.1; // [meter]

        /// <summary>
        /// Stays null until CheckDuplication has run, which is how the getter tells an unchecked
        /// item from a checked one.
        /// </summary>
        private bool? _isDuplicate;

        /// <summary>
        ///     Constructor of <see cref="TrolleySynchronizationItemBase" />.
        /// </summary>
        /// <param name="type">The type of the derived trolley item.</param>
        /// <param name="timeStamp">The timestamp [microseconds].</param>
        /// <param name="odometer">The odometer value [meter].</param>
        protected TrolleySynchronizationItemBase(TrolleyDataItemType type, long timeStamp, double odometer)
            : base(type, timeStamp, odometer)
        {
        }

        /// <inheritdoc />
        public bool IsDuplicate
        {
            get
            {
                if (!_isDuplicate.HasValue)
                {
                    // Reading the flag before any check throws instead of returning a default
                    // false.
                    throw new InvalidOperationException("Item is not part of a " + nameof(TrolleyData)
                                                                                 + " collection");
                }
                return _isDuplicate.Value;
            }
            private set => _isDuplicate = value;
        }

        /// <summary>
        /// Only items with a later timestamp are compared, so in a group of duplicates every item
        /// except the last is flagged. The array may contain this item itself, because the
        /// timestamp filter skips it. Each call recomputes the flag from scratch.
        /// </summary>
        internal void CheckDuplication(TrolleySynchronizationItemBase[] others)
        {
            IsDuplicate = CheckOdometerDuplication(others);
            if (TryGetCode(this, out var code))
            {
                // The OR keeps a flag that the odometer check has already set.
                IsDuplicate |= CheckCodeDuplication(code, others);
            }
            else if (TryGetChainage(this, out var chainage))
            {
                IsDuplicate |= CheckChainageDuplication(chainage, others);
            }
            else
            {
                throw new ArgumentOutOfRangeException("invalid synchronization type: " + this);
            }
        }

        /// <summary>
        /// The difference is absolute, so a later item counts on either side. With this item at
        /// 100.00 m, later items at 100.05 m or at 99.95 m flag it, while ones at 100.20 m or at
        /// 95.0 m do not.
        /// </summary>
        private bool CheckOdometerDuplication(TrolleySynchronizationItemBase[] others)
        {
            return others.Where(w => w.TimeStamp > TimeStamp)
                .Any(other => Math.Abs(other.Odometer - Odometer) < MinimumOdometerDistance);
        }

        private bool CheckCodeDuplication(string code, TrolleySynchronizationItemBase[] others)
        {
            // TryGetCode reads codes from both classes, so a later TrolleySynchronizationPoint and
            // a later TrolleyChainagePointNumber with the same code both match.
            return others.Where(w => w.TimeStamp > TimeStamp)
                .Any(other => TryGetCode(other, out var otherCode) && otherCode == code);
        }

        private bool CheckChainageDuplication(double chainage, TrolleySynchronizationItemBase[] others)
        {
            // Chainage values are compared with double.Equals, so 1200.0 and 1200.00001 count as
            // different.
            return others.Where(w => w.TimeStamp > TimeStamp)
                .Any(other => TryGetChainage(other, out var otherChainage) && otherChainage.Equals(chainage));
        }

        /// <summary>
        /// Maps the two code-carrying classes to their PointNumber; any other item gives null and
        /// false.
        /// </summary>
        private static bool TryGetCode(TrolleySynchronizationItemBase item, out string code)
        {
            var pt = item as TrolleySynchronizationPoint;
            if (pt != null)
            {
                code = pt.PointNumber;
                return true;
            }
            var chainPt = item as TrolleyChainagePointNumber;
            if (chainPt != null)
            {
                code = chainPt.PointNumber;
                return true;
            }
            code = null;
            return false;
        }

        private static bool TryGetChainage(TrolleySynchronizationItemBase item, out double chainage)
        {
            var chain = item as TrolleyChainageValue;
            if (chain != null)
            {
                chainage = chain.Chainage;
                return true;
            }
            chainage = 0;
            return false;
        }
    }
}
