/*
 * Wraps a trolley synchronization item as a point with an identifier, an optional chainage and the
 * odometer at which it was recorded. The identifier is the item's trimmed point number or, for
 * chainage items, the chainage written with 15 decimals; construction fails when it is empty.
 * Equality compares item type and identifier, while the hash uses only the identifier, which equal
 * points always share.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.IO.Trolley.Items;

namespace Brimeto.Rw.GedoScan2.Core.Synchronization
{
    [SuppressMessage("ReSharper", "NotAccessedField.Global")]
    [SuppressMessage("ReSharper", "ConvertToAutoPropertyWithPrivateSetter")]
    [SuppressMessage("ReSharper", "ConvertToAutoPropertyWhenPossible")]
    [DebuggerDisplay("{Item}")]
    public class SynchronizationPoint : IEquatable<SynchronizationPoint>
    {
        public SynchronizationPoint(ITrolleySynchronizationItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            string identifier = GetMetadata(item, out double? chainage);
            if (string.IsNullOrEmpty(identifier))
            {
                throw new ArgumentException("synchronization code is empty: " + item);
            }

            Identifier = identifier;
            Chainage = chainage;
            Item = item;
            Odometer = item.Odometer;
        }

        public string Identifier { get; }

        public double? Chainage { get; }

        public ITrolleySynchronizationItem Item { get; }

        public double Odometer { get; }

        public Point3D? ReferencePoint { get; internal set; }

        /// <summary>
        /// True only for point-number synchronization items whose untrimmed number ends in _start
        /// or _stop; chainage items never qualify.
        /// </summary>
        public bool IsImuStartEndPoint
        {
            get
            {
                if (!(Item is TrolleySynchronizationPoint synchronizationPoint) || synchronizationPoint.PointNumber == null)
                {
                    return false;
                }

                return synchronizationPoint.PointNumber.EndsWith("_start") || synchronizationPoint.PointNumber.EndsWith("_stop");
            }
        }

        public override string ToString()
        {
            NumberFormatInfo numberFormatInfo = NumberFormatInfo.InvariantInfo;
            // Chainage points print the chainage with three decimals in invariant culture; others
            // print the quoted identifier.
            if (!Chainage.HasValue)
            {
                return string.Format(numberFormatInfo, "RefPoint '{0}'", Identifier);
            }

            return string.Format(numberFormatInfo, "Chainage {0:F3}m", Chainage.Value);
        }

        public string ToString(UnitDisplayStyle largeDistanceUnitStyle)
        {
            if (Chainage != null)
            {
                return largeDistanceUnitStyle.FormatWithUnit(Chainage.Value);
            }

            return Identifier;
        }

        public bool Equals(SynchronizationPoint other)
        {
            // Items of different types with the same identifier are unequal, which keeps a
            // synchronization point number and a chainage point number with the same text apart.
            return other != null && other.Item.Type == Item.Type && other.Identifier == Identifier;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SynchronizationPoint);
        }

        public override int GetHashCode()
        {
            return Identifier.GetHashCode();
        }

        private static string GetMetadata(ITrolleySynchronizationItem item, out double? chainage)
        {
            switch (item)
            {
                case TrolleySynchronizationPoint synchronizationPointItem:
                    chainage = null;
                    return synchronizationPointItem.PointNumber.Trim();

                case TrolleyChainagePointNumber chainagePointNumberItem:
                    chainage = null;
                    return chainagePointNumberItem.PointNumber.Trim();

                case TrolleyChainageValue chainageValueItem:
                    chainage = chainageValueItem.Chainage;
                    // Chainage items always produce an identifier, for example 1234.5 becomes
                    // 1234.500000000000000; the current culture decides the decimal separator.
                    return chainageValueItem.Chainage.ToString("F15");

                default:
                    throw new NotSupportedException("unknown synchronization item type: " + item);
            }
        }
    }
}
