/*
 * Base for track metadata that covers a stretch between a local start and end chainage
 * (horizontal, vertical, cant, gauge extension, precamber and pantograph height elements). Items
 * are equal when their type and both chainages match exactly, and sort by start, then end
 * chainage. When a chainage transform reverses the direction, start and end swap and the subclass
 * is told through OnChainageDirectionReversed so it can swap its own start and end values.
 */
using System;

namespace Brimeto.Rw.Core.Track.Metadata.IntervalData
{
    /// <summary>
    /// Track metadata valid on an interval of local chainages
    /// </summary>
    public interface ITrackIntervalMetadataItem
    {
        double LocalStartChainage { get; }

        double LocalEndChainage { get; }

        double Length { get; }

        bool Contains(double localChainage);
    }

    public abstract class IntervalMetadataItemBase : ITrackIntervalMetadataItem,
        IEquatable<IntervalMetadataItemBase>, IComparable<IntervalMetadataItemBase>
    {
        protected IntervalMetadataItemBase(double localStartChainage, double localEndChainage)
        {
            LocalStartChainage = localStartChainage;
            LocalEndChainage = localEndChainage;
        }

        public double LocalStartChainage { get; private set; }

        public double LocalEndChainage { get; private set; }

        public double Length => LocalEndChainage - LocalStartChainage;

        /// <summary>
        /// True if the chainage lies in [start, end], both ends included.
        /// </summary>
        public bool Contains(double localChainage)
        {
            return LocalStartChainage <= localChainage && localChainage <= LocalEndChainage;
        }

        /// <summary>
        /// Relative position of the chainage in the interval, 0 at the start and 1 at the end
        /// (clamped; 0 for an interval of zero length).
        /// </summary>
        protected double GetRelativePosition(double localChainage)
        {
            var length = Length;
            if (!(length > 0)) return 0;
            var t = (localChainage - LocalStartChainage) / length;
            return t < 0 ? 0 : t > 1 ? 1 : t;
        }

        protected internal abstract byte[] ToBytes();

        internal abstract IntervalMetadataItemBase Clone();

        /// <summary>
        /// Maps both chainages through the transform; if that reverses their order they swap and
        /// <see cref="OnChainageDirectionReversed"/> is called.
        /// </summary>
        internal void ModifyLocalChainage(Func<double, double> transform)
        {
            var start = transform(LocalStartChainage);
            var end = transform(LocalEndChainage);
            if (start > end)
            {
                LocalStartChainage = end;
                LocalEndChainage = start;
                OnChainageDirectionReversed();
            }
            else
            {
                LocalStartChainage = start;
                LocalEndChainage = end;
            }
        }

        /// <summary>
        /// Called after start and end chainage swapped; subclasses swap their start and end values.
        /// </summary>
        protected virtual void OnChainageDirectionReversed()
        {
        }

        public bool Equals(IntervalMetadataItemBase other)
        {
            return other != null && other.GetType() == GetType()
                   && LocalStartChainage.Equals(other.LocalStartChainage)
                   && LocalEndChainage.Equals(other.LocalEndChainage);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IntervalMetadataItemBase);
        }

        public override int GetHashCode()
        {
            return (LocalStartChainage.GetHashCode() * 397) ^ LocalEndChainage.GetHashCode();
        }

        public int CompareTo(IntervalMetadataItemBase other)
        {
            if (other == null) return -1;
            var c = LocalStartChainage.CompareTo(other.LocalStartChainage);
            return c != 0 ? c : LocalEndChainage.CompareTo(other.LocalEndChainage);
        }
    }
}
