/*
 * Precamber of a span between two local chainages: a parabolic offset that is 0 at both ends and
 * MidSpan in the middle.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core.Track.Metadata.Serialization;

namespace Brimeto.Rw.Core.Track.Metadata.IntervalData
{
    public class PrecamberElement : IntervalMetadataItemBase, IEquatable<PrecamberElement>
    {
        public PrecamberElement(double localStartChainage, double localEndChainage, double midSpan)
            : base(localStartChainage, localEndChainage)
        {
            MidSpan = midSpan;
        }

        public double MidSpan { get; }

        /// <summary>
        /// Offset at the chainage: MidSpan * 4t(1 - t) with t the relative position in the span.
        /// </summary>
        public double GetSpanAt(double localChainage)
        {
            var t = GetRelativePosition(localChainage);
            return MidSpan * 4 * t * (1 - t);
        }

        public bool Equals(PrecamberElement other) => base.Equals(other) && MidSpan.Equals(other.MidSpan);

        public override bool Equals(object obj) => Equals(obj as PrecamberElement);

        public override int GetHashCode() => (base.GetHashCode() * 397) ^ MidSpan.GetHashCode();

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Precamber [{0,7:F3}m:{1,7:F3}m] {2:F3}m",
                LocalStartChainage, LocalEndChainage, MidSpan);
        }

        protected internal override byte[] ToBytes()
        {
            return TrackMetadataSerializer.SerializeHorizontalElement(this);
        }

        internal override IntervalMetadataItemBase Clone()
        {
            return new PrecamberElement(LocalStartChainage, LocalEndChainage, MidSpan);
        }
    }
}
