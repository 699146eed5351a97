/*
 * Ties an identified survey point to its projection onto a track, so points can be compared by id
 * and sorted along the track. Instances exist only through TryMapReferencePoint, and chainage and
 * offset are read from the projection on each access.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Track.Projections
{
    public sealed class MappedReferencePoint : IEquatable<MappedReferencePoint>, IComparable<MappedReferencePoint>
    {
        public static bool TryMapReferencePoint(string id, Point3D refPoint, BSplineTrack track, out MappedReferencePoint result)
        {
            // Returns false with a null result when the projection fails. A null or empty id still
            // throws from the constructor, even after a successful projection.
            if (track.TryProject(true, refPoint, true, out var projectionResult))
            {
                result = new MappedReferencePoint(id, projectionResult);
                return true;
            }

            result = null;
            return false;
        }

        private MappedReferencePoint(string id, ITrackProjectionResult projectionResult)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("ptno is null/empty");
            }

            Id = id;
            TrackInfo = projectionResult;
        }

        public string Id { get; }
        public Point3D ReferencePoint => TrackInfo.OriginalPoint;
        public double LocalChainage => TrackInfo.LocalStation;
        public Station GlobalChainage => TrackInfo.GlobalStation;
        public ITrackProjectionResult TrackInfo { get; }
        /// <summary>
        /// Recomputed on every access, perpendicular to both gradient and cant.
        /// </summary>
        public CoordinateOffset TrackOffset => TrackInfo.MeasureOffsetToCenter(true, true);

        public override bool Equals(object obj)
        {
            return Equals(obj as MappedReferencePoint);
        }

        public bool Equals(MappedReferencePoint other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }
                
            // Equality looks only at the id, compared ordinally, so two points with the same id
            // but different positions are equal. GetHashCode uses the id to match.
            return String.Equals(Id, other.Id);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            // Invariant formatting gives local chainage to three decimals; for example, id P1 at
            // 12.3456 becomes "P1 @ 12.346m" followed by the point.
            return string.Format(NumberFormatInfo.InvariantInfo,
                "{0} @ {1:F3}m {2}", Id, LocalChainage, ReferencePoint);
        }

        public int CompareTo(MappedReferencePoint other)
        {
            if (ReferenceEquals(other, this))
            {
                return 0;
            }

            if (ReferenceEquals(other, null))
            {
                // A null other sorts before every instance.
                return 1;
            }
            
            var station = LocalChainage;
            var otherStation = other.LocalChainage;

            if (station > otherStation)
            {
                return 1;
            }
            
            if (station < otherStation)
            {
                return -1;
            }

            // Equal chainages fall back to an ordinal id comparison, so the order among them is
            // deterministic.
            return string.Compare(Id, other.Id, StringComparison.Ordinal);
        }
    }
}
