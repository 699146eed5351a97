/*
 * Holds a point in track-relative terms: lateral offset, height and local chainage, with value
 * equality over all three. ToString prints three decimals in invariant culture; lateral 0.5,
 * height 1.2 and chainage 100.2 give ">  0.500m, ^  1.200m, s=100.200m".
 */
using System;
using System.Globalization;

namespace Brimeto.Rw.GedoScan2.Core.InversePointCloudTransform
{
    public readonly struct Point2DWithLocalChainage : IEquatable<Point2DWithLocalChainage>
    {
        public Point2DWithLocalChainage(double lateral, double height, double localChainage)
        {
            Lateral = lateral;
            Height = height;
            LocalChainage = localChainage;
        }

        public double Lateral { get; }
        public double Height { get; }
        public double LocalChainage { get; }

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture.NumberFormat, "> {0,6:F3}m, ^ {1,6:F3}m, s={2,6:F3}m", Lateral, Height, LocalChainage);

        /// <summary>
        /// double.Equals treats NaN as equal to NaN, unlike ==, which keeps Equals consistent with
        /// GetHashCode.
        /// </summary>
        public bool Equals(Point2DWithLocalChainage other) => 
            Lateral.Equals(other.Lateral) 
         && Height.Equals(other.Height) 
         && LocalChainage.Equals(other.LocalChainage);

        public override bool Equals(object? obj) => 
            obj is Point2DWithLocalChainage p && Equals(p);

        public override int GetHashCode() => 
            HashCode.Combine(Lateral, Height, LocalChainage);
    }
}
