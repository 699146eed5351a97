/*
 * A horizontal alignment element (straight, arc, transition curve ...) between two local
 * chainages with the radius at its start and end. A radius of 0 stands for a straight (zero
 * curvature); the sign gives the side of the curve. Between start and end the curvature 1/R
 * changes linearly, as in a clothoid, and is constant for an arc with equal radii.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core.Track.Metadata.Serialization;

namespace Brimeto.Rw.Core.Track.Metadata.IntervalData
{
    public class HorizontalTrackElement : IntervalMetadataItemBase, IEquatable<HorizontalTrackElement>
    {
        public HorizontalTrackElement(double localStartChainage, double localEndChainage, HorizontalTrackElementType type,
            double radiusStart, double radiusEnd)
            : base(localStartChainage, localEndChainage)
        {
            Type = type;
            RadiusStart = radiusStart;
            RadiusEnd = radiusEnd;
        }

        public HorizontalTrackElementType Type { get; }

        public double RadiusStart { get; private set; }

        public double RadiusEnd { get; private set; }

        /// <summary>
        /// Radius at the chainage (0 on a straight), interpolating the curvature linearly.
        /// </summary>
        public double InterpolateHorizontalRadius(double localChainage)
        {
            var k = InterpolateCurvature(localChainage);
            return k.Equals(0d) ? 0d : 1 / k;
        }

        /// <summary>
        /// Curvature 1/R at the chainage, changing linearly from start to end (0 on a straight).
        /// </summary>
        public double InterpolateCurvature(double localChainage)
        {
            var k0 = RadiusStart.Equals(0d) ? 0d : 1 / RadiusStart;
            var k1 = RadiusEnd.Equals(0d) ? 0d : 1 / RadiusEnd;
            return k0 + (k1 - k0) * GetRelativePosition(localChainage);
        }

        public bool Equals(HorizontalTrackElement other)
        {
            return base.Equals(other) && Type == other.Type && RadiusStart.Equals(other.RadiusStart) && RadiusEnd.Equals(other.RadiusEnd);
        }

        public override bool Equals(object obj) => Equals(obj as HorizontalTrackElement);

        public override int GetHashCode()
        {
            return (((base.GetHashCode() * 397) ^ (int)Type) * 397 ^ RadiusStart.GetHashCode()) * 397 ^ RadiusEnd.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} [{1,7:F3}m:{2,7:F3}m] R={3:F3}m..{4:F3}m",
                Type, LocalStartChainage, LocalEndChainage, RadiusStart, RadiusEnd);
        }

        /// <summary>
        /// Running the other way the element starts with the former end radius, and a curve to
        /// the left becomes a curve to the right, so the radii also change sign.
        /// </summary>
        protected override void OnChainageDirectionReversed()
        {
            var start = RadiusStart;
            RadiusStart = -RadiusEnd;
            RadiusEnd = -start;
        }

        protected internal override byte[] ToBytes()
        {
            return TrackMetadataSerializer.SerializeHorizontalElement(this);
        }

        internal override IntervalMetadataItemBase Clone()
        {
            return new HorizontalTrackElement(LocalStartChainage, LocalEndChainage, Type, RadiusStart, RadiusEnd);
        }
    }
}
