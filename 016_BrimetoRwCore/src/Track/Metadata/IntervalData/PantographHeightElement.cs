/*
 * Pantograph height above the rails between two local chainages, changing linearly from the start
 * to the end height.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core.Track.Metadata.Serialization;

namespace Brimeto.Rw.Core.Track.Metadata.IntervalData
{
    /// <summary>
    /// The start and end heights belong to the start and end chainage of the base, and they stay
    /// paired with them through interpolation, equality, cloning and direction reversal.
    /// </summary>
    public class PantographHeightElement : IntervalMetadataItemBase, IEquatable<PantographHeightElement>
    {
        public PantographHeightElement(double localStartChainage, double localEndChainage, double pantographStartHeight,
            double pantographEndHeight)
            : base(localStartChainage, localEndChainage)
        {
            PantographStartHeight = pantographStartHeight;
            PantographEndHeight = pantographEndHeight;
        }

        public double PantographStartHeight { get; private set; }

        public double PantographEndHeight { get; private set; }

        /// <summary>
        /// This interpolates linearly through GetRelativePosition, which clamps to the interval.
        /// For chainage 100..200 and heights 5.0..5.5, chainage 150 gives t = 0.5 and 5.25,
        /// chainage 250 is clamped to 5.5, and a zero-length interval yields the start height.
        /// </summary>
        public double GetPantographHeightAt(double localChainage)
        {
            return PantographStartHeight + (PantographEndHeight - PantographStartHeight) * GetRelativePosition(localChainage);
        }

        /// <summary>
        /// Base equality already requires the same runtime type and exactly equal chainages. The
        /// heights are also compared with exact double equality, so tiny rounding differences make
        /// two elements unequal.
        /// </summary>
        public bool Equals(PantographHeightElement other)
        {
            return base.Equals(other) && PantographStartHeight.Equals(other.PantographStartHeight)
                   && PantographEndHeight.Equals(other.PantographEndHeight);
        }

        public override bool Equals(object obj) => Equals(obj as PantographHeightElement);

        public override int GetHashCode()
        {
            return ((base.GetHashCode() * 397) ^ PantographStartHeight.GetHashCode()) * 397 ^ PantographEndHeight.GetHashCode();
        }

        public override string ToString()
        {
            // InvariantCulture keeps the decimal separator independent of the current locale.
            return string.Format(CultureInfo.InvariantCulture, "Pantograph [{0,7:F3}m:{1,7:F3}m] {2:F3}m..{3:F3}m",
                LocalStartChainage, LocalEndChainage, PantographStartHeight, PantographEndHeight);
        }

        /// <summary>
        /// This only swaps the heights, so each stays at its chainage after the base swapped start
        /// and end. Unlike the horizontal radii, no sign change is applied.
        /// </summary>
        protected override void OnChainageDirectionReversed()
        {
            var h = PantographStartHeight;
            PantographStartHeight = PantographEndHeight;
            PantographEndHeight = h;
        }

        protected internal override byte[] ToBytes()
        {
            return TrackMetadataSerializer.SerializePantographElement(this);
        }

        /// <summary>
        /// This copies the current, possibly reversed, chainages and heights into a new element.
        /// </summary>
        internal override IntervalMetadataItemBase Clone()
        {
            return new PantographHeightElement(LocalStartChainage, LocalEndChainage, PantographStartHeight, PantographEndHeight);
        }
    }
}
