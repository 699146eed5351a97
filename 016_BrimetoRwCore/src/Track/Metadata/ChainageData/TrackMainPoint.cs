/*
 * Marks a main point of the track at a local chainage with a class and a type, and serialises
 * itself through TrackMetadataSerializer.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core.Track.Metadata.Serialization;

namespace Brimeto.Rw.Core.Track.Metadata.ChainageData
{
    /// <summary>
    /// Defines type of track control points.
    /// </summary>
    public sealed class TrackMainPoint : ChainageMetadataItemBase, IEquatable<TrackMainPoint>
    {
        public TrackMainPoint(double localChainage, TrackMainPointClass mpClass, TrackMainPointType type)
            : base(localChainage)
        {
            Type = type;
            Class = mpClass;
        }

        public TrackMainPointClass Class { get; }
        public TrackMainPointType Type { get; }

        #region Equality & Comparation members

        public bool Equals(TrackMainPoint other)
        {
            // Class is not compared, so points at the same chainage with the same type are equal
            // even when their classes differ.
            return base.Equals(other) && this.Type == other.Type;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TrackMainPoint);
        }

        public override int GetHashCode()
        {
            // Combines Type with the base chainage hash; leaving Class out keeps the hash
            // consistent with Equals.
            return ((int) Type * 397) ^ base.GetHashCode();
        }

        public override string ToString()
        {
            // The chainage is right-aligned in 7 characters with 3 decimals, so 12.5 prints as "
            // 12.500m".
            return string
                .Format(CultureInfo.InvariantCulture, "Main Point [{0,7:F3}m] {1} ({2})", LocalChainage, Type, Class);
        }

        #endregion

        protected internal override byte[] ToBytes()
        {
            return TrackMetadataSerializer.SerializeMainPoint(this);
        }

        internal override ChainageMetadataItemBase Clone()
        {
            return new TrackMainPoint(LocalChainage, Class, Type);
        }
    }
}
