/*
 * Base for track metadata tied to one local chainage. It provides equality, hashing and ordering
 * by chainage, plus an in-place chainage transform used when tracks are merged.
 */
using Brimeto.Rw.Core.Serialization;
using System;

namespace Brimeto.Rw.Core.Track.Metadata.ChainageData
{
    /// <summary>
    /// Defines element of track containing information mapped to a specific
    /// point defined by the chainage value.
    /// </summary>
    public abstract class ChainageMetadataItemBase : ITrackChainageMetadataItem, 
        IEquatable<ChainageMetadataItemBase>, IComparable<ChainageMetadataItemBase>
    {
        /// <summary>
        /// Subclasses supply their serialised form and a copy of themselves.
        /// </summary>
        protected internal abstract byte[] ToBytes();
        internal abstract ChainageMetadataItemBase Clone();

        /// <summary>
        /// Gets local chainage value where this element starts.
        /// </summary>
        public double LocalChainage { get; private set; }

        /// <summary>
        /// Initializes base class.
        /// </summary>
        /// <param name="localChainage">Local chainage this element starts at.</param>
        protected ChainageMetadataItemBase(double localChainage)
        {
            this.LocalChainage = localChainage;
        }

        /// <summary>
        /// Transforms the local chainage associated with this instance using the provided transform method.
        /// This is useful when the metadata is to be added to a continuing track.
        /// 
        /// The typical use case would be to merge several <see href="Brimeto.Rw.Core.Track.Metadata.TrackMetadata"/> after
        /// first adjusting the coordinates (i.e. the length of the track) to account for the fact that they overlap.  This
        /// process will inherently change the length of the tracks and so the local chainages of the metadata must be adjusted.
        /// </summary>
        internal void ModifyLocalChainage(Func<double, double> transform)
        {
            // Mutates this instance: for example, x => x + 100 moves an item at 12.5 to 112.5, and
            // every collection holding this object sees the new value.
            LocalChainage = transform(LocalChainage);
        }

        #region Equality & Comparation members

        public bool Equals(ChainageMetadataItemBase other)
        {
            // Compares chainage only, with an exact double match; subclasses add their own fields
            // on top.
            return other != null && LocalChainage.Equals(other.LocalChainage);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ChainageMetadataItemBase);
        }

        public override int GetHashCode()
        {
            return LocalChainage.GetHashCode();
        }

        public int CompareTo(ChainageMetadataItemBase other)
        {
            // A null other makes this instance sort first.
            if (other == null)
                return -1;

            if (LocalChainage < other.LocalChainage)
                return -1;
            if (LocalChainage > other.LocalChainage)
                return +1;

            // Equal chainages fall back to the ordinal type name, so at 50.0 a TrackMainPoint
            // ('T') sorts before a VerticalIntersectionPoint ('V').
            return string.CompareOrdinal(GetType().Name, other.GetType().Name);
        }

        #endregion
    }
}
