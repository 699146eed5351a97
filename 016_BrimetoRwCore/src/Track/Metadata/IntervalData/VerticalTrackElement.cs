/*
 * A vertical alignment element between two local chainages: the virtual elevation (elevation of
 * the gradient lines' intersection geometry) and the vertical radius at start and end, and the
 * kind of the vertical curve. A radius of 0 stands for a straight gradient. The metadata reader
 * links each element to the following one through ConnectTo.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core.Track.Metadata.Serialization;

namespace Brimeto.Rw.Core.Track.Metadata.IntervalData
{
    public class VerticalTrackElement : IntervalMetadataItemBase, IEquatable<VerticalTrackElement>
    {
        public VerticalTrackElement(double localStartChainage, double startVirtualElevation, double startRadius,
            double localEndChainage, double endVirtualElevation, double endRadius, VerticalCurveType verticalCurveType)
            : base(localStartChainage, localEndChainage)
        {
            StartVirtualElevation = startVirtualElevation;
            EndVirtualElevation = endVirtualElevation;
            StartRadius = startRadius;
            EndRadius = endRadius;
            VerticalCurveType = verticalCurveType;
        }

        public double StartVirtualElevation { get; private set; }

        public double EndVirtualElevation { get; private set; }

        public double StartRadius { get; private set; }

        public double EndRadius { get; private set; }

        public VerticalCurveType VerticalCurveType { get; }

        /// <summary>
        /// The element that follows this one, set by <see cref="ConnectTo"/>.
        /// </summary>
        public VerticalTrackElement Next { get; private set; }

        /// <summary>
        /// The element before this one, set by <see cref="ConnectTo"/> of that element.
        /// </summary>
        public VerticalTrackElement Previous { get; private set; }

        public void ConnectTo(VerticalTrackElement next)
        {
            Next = next;
            if (next != null) next.Previous = this;
        }

        /// <summary>
        /// Vertical radius at the chainage (0 on a straight gradient), the curvature changing
        /// linearly from start to end.
        /// </summary>
        public double VerticalRadiusAt(double localChainage)
        {
            var k0 = StartRadius.Equals(0d) ? 0d : 1 / StartRadius;
            var k1 = EndRadius.Equals(0d) ? 0d : 1 / EndRadius;
            var k = k0 + (k1 - k0) * GetRelativePosition(localChainage);
            return k.Equals(0d) ? 0d : 1 / k;
        }

        public bool Equals(VerticalTrackElement other)
        {
            return base.Equals(other) && VerticalCurveType == other.VerticalCurveType
                   && StartVirtualElevation.Equals(other.StartVirtualElevation) && EndVirtualElevation.Equals(other.EndVirtualElevation)
                   && StartRadius.Equals(other.StartRadius) && EndRadius.Equals(other.EndRadius);
        }

        public override bool Equals(object obj) => Equals(obj as VerticalTrackElement);

        public override int GetHashCode()
        {
            return (((base.GetHashCode() * 397) ^ StartVirtualElevation.GetHashCode()) * 397 ^ EndVirtualElevation.GetHashCode()) * 397
                   ^ StartRadius.GetHashCode() ^ (EndRadius.GetHashCode() * 17);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Vertical {0} [{1,7:F3}m:{2,7:F3}m] H={3:F3}m..{4:F3}m R={5:F3}m..{6:F3}m",
                VerticalCurveType, LocalStartChainage, LocalEndChainage, StartVirtualElevation, EndVirtualElevation, StartRadius, EndRadius);
        }

        protected override void OnChainageDirectionReversed()
        {
            var h = StartVirtualElevation;
            StartVirtualElevation = EndVirtualElevation;
            EndVirtualElevation = h;
            var r = StartRadius;
            StartRadius = EndRadius;
            EndRadius = r;
        }

        protected internal override byte[] ToBytes()
        {
            return TrackMetadataSerializer.SerializeVerticalElement(this);
        }

        internal override IntervalMetadataItemBase Clone()
        {
            return new VerticalTrackElement(LocalStartChainage, StartVirtualElevation, StartRadius, LocalEndChainage,
                EndVirtualElevation, EndRadius, VerticalCurveType);
        }
    }
}
