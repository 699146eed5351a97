/*
 * Records a vertical intersection point at a local chainage, together with its virtual elevation.
 * The rounding type is derived from the sign of the design radius. Equality, hashing, text output
 * and cloning all cover these fields.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core.Track.Metadata.Serialization;

namespace Brimeto.Rw.Core.Track.Metadata.ChainageData
{
    /// <summary>
    /// Defines vertical intersection point.
    /// This is the point where the gradient changes.
    /// </summary>
    public sealed class VerticalIntersectionPoint : ChainageMetadataItemBase, 
        IEquatable<VerticalIntersectionPoint>
    {
        /// <summary>
        /// Initializes metadata item.
        /// </summary>
        /// <param name="localChainage">Localized 3D distance along track.</param>
        /// <param name="radius">Gradient radius used during vertical track design.</param>
        /// <param name="virtualElevation">Contorl point's virtual elevation.</param>
        public VerticalIntersectionPoint(double localChainage, double radius, double virtualElevation)
            : base(localChainage)
        {
            // A NaN or infinite radius is stored as 0 with Flat rounding, so Radius is always
            // finite.
            if (double.IsNaN(radius) || double.IsInfinity(radius))
            {
                Radius = 0;
                RoundingType = VerticalIntersectionRoundingType.Flat;
            }
            else
            {
                Radius = radius;
                // The sign picks the rounding: for example, 2500 gives Crest, -2500 gives Sag and
                // 0 gives Flat.
                RoundingType = radius > 0
                    ? VerticalIntersectionRoundingType.Crest
                    : (radius < 0
                        ? VerticalIntersectionRoundingType.Sag
                        : VerticalIntersectionRoundingType.Flat);
            }

            VirtualElevation = virtualElevation;
        }

        /// <summary>
        /// Gets the type of rounding used for the vertical track design.
        /// </summary>
        public VerticalIntersectionRoundingType RoundingType { get; private set; }

        /// <summary>
        /// Gets radius value used for vertical design.
        /// </summary>
        public double Radius { get; private set; }

        /// <summary>
        /// Gets virtual elevation / intersection point elevation.
        /// Target gradient direction value is evaluated towards this value.
        /// </summary>
        public double VirtualElevation { get; private set; }

        #region Equality & Comparation members
        
        public bool Equals(VerticalIntersectionPoint other)
        {
            // RoundingType follows from Radius, but both are compared along with chainage and
            // elevation, and the doubles must match exactly.
            return base.Equals(other) &&
                    this.RoundingType == other.RoundingType &&
                    Radius.Equals(other.Radius) && 
                    VirtualElevation.Equals(other.VirtualElevation);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as VerticalIntersectionPoint);
        }


        public override int GetHashCode()
        {
            // unchecked lets the multiply-xor steps overflow silently instead of throwing when
            // overflow checking is on.
            unchecked
            {
                var hashCode = base.GetHashCode();
                hashCode = (hashCode*397) ^ (int) RoundingType;
                hashCode = (hashCode*397) ^ Radius.GetHashCode();
                hashCode = (hashCode*397) ^ VirtualElevation.GetHashCode();
                return hashCode;
            }
        }

        public override string ToString()
        {
            // The chainage is padded to 7 characters, and radius and elevation show 3 decimals, so
            // a radius of -2500 reads R=-2500.000m.
            return string.Format(CultureInfo.InvariantCulture,
                                    "Vertical Intersection [{0,7:F3}m] {1} (R={2:F3}m) towards Z={3:F3}m", 
                                    LocalChainage, RoundingType, Radius, VirtualElevation);
        }

        #endregion

        protected internal override byte[] ToBytes()
        {
            return TrackMetadataSerializer.SerializeVerticalElement(this);
        }

        internal override ChainageMetadataItemBase Clone()
        {
            // Runs the constructor again; because the stored radius is already finite, the same
            // rounding type is derived.
            return new VerticalIntersectionPoint(LocalChainage, Radius, VirtualElevation);
        }
    }
}
