/*
 * Describes how two survey lines meet, identified by point numbers and reading directions, either
 * as an overlap or as a gap. Each connection carries a 3D offset, the dot product of the two
 * directions and a quality. Connections are created only through the two internal factories, which
 * build the object and then rate it with the settings.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.IMU.Merge.Connection
{
    public class ImuDataConnection
    {
        /// <summary>
        /// Rejects a negative overlap length and any station offset beyond ±0.005. It then stores
        /// the overlap as a negative value in the offset, so an overlap of 12.3 is carried as −12.3
        /// alongside the given lateral and height values.
        /// </summary>
        internal static ImuDataConnection CreateOverlapConnection(string pointNumber1, bool line1IsReversed,  
                                                                  string pointNumber2, bool line2IsReversed, 
                                                                  double overlapLength, CoordinateOffset3D offset, 
                                                                  double directionDotProduct, ImuMergeSettings settings)
        {
            if (overlapLength < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(overlapLength), $"negative overlap length {overlapLength}");
            }

            if (Math.Abs(offset.Station) > 0.005)
            {
                throw new ArgumentException($"delta chainage should be zero for overlapping connections, but got {offset.Station}");
            }
            
            var fixedOffset = new CoordinateOffset3D(offset.Lateral, -overlapLength, offset.Height);
            
            var conn = new ImuDataConnection(
                pointNumber1, line1IsReversed, 
                pointNumber2, line2IsReversed,
                fixedOffset,
                directionDotProduct,
                true
            );

            // Quality is assigned after construction because GetConnectionQuality rates the
            // finished connection, offset and angle included.
            conn.Quality = settings.GetConnectionQuality(conn);
            
            return conn;
        }
        
        /// <summary>
        /// Keeps the measured offset exactly as given, with no range checks.
        /// </summary>
        internal static ImuDataConnection CreateConnectionWithGap(string pointNumber1, bool line1IsReversed,  
                                                                  string pointNumber2, bool line2IsReversed, 
                                                                  CoordinateOffset3D offset, 
                                                                  double directionDotProduct, ImuMergeSettings settings)
        {
            var conn = new ImuDataConnection(
                pointNumber1, line1IsReversed, 
                pointNumber2, line2IsReversed,
                offset,
                directionDotProduct,
                false
            );

            conn.Quality = settings.GetConnectionQuality(conn);
            
            return conn;
        }

        private ImuDataConnection(string pointNumber1, bool line1IsReversed, 
                                  string pointNumber2, bool line2IsReversed,
                                  CoordinateOffset3D offset, double directionDotProduct, bool isOverlap)
        {
            PointNumber1 = pointNumber1;
            Line1IsReversed = line1IsReversed;
            PointNumber2 = pointNumber2;
            Line2IsReversed = line2IsReversed;
            IsOverlap = isOverlap;
            Offset = offset;
            DirectionDotProduct = directionDotProduct;
        }
        
        public string PointNumber1 { get; }
        public string PointNumber2 { get; }
        public bool Line1IsReversed { get; }
        public bool Line2IsReversed { get; }
        public bool IsOverlap { get; }
        public CoordinateOffset3D Offset { get; }
        public double DirectionDotProduct { get; }

        /// <summary>
        /// Angle in radians between the two line directions, from 0 to π. Dot products outside
        /// −1..1 give NaN.
        /// </summary>
        public double DirectionAngle => Math.Acos(DirectionDotProduct);
        
        public ImuDataConnectionQuality Quality { get; internal set; }

        /// <summary>
        /// True only for the Valid quality; any other rating counts as not valid.
        /// </summary>
        public bool IsValid => Quality == ImuDataConnectionQuality.Valid;

        /// <summary>
        /// Uses invariant formatting, so the angle always prints with a dot and three decimals, in
        /// degrees from 0 to 180.
        /// </summary>
        public override string ToString()
        {
            var angleDegrees = DirectionAngle * 180.0 / Math.PI;
            
            if (IsOverlap)
            {
                return string.Format(NumberFormatInfo.InvariantInfo, "Overlap {0} (offset {1} angle {2:+0.000;-0.000}°) for '{3}' <-> '{4}'",
                    Quality, Offset, angleDegrees, PointNumber1, PointNumber2);
            }
            
            return string.Format(NumberFormatInfo.InvariantInfo, "Gap {0} (offset {1} angle {2:+0.000;-0.000}°) between '{3}' <--> '{4}'",
                Quality, Offset, angleDegrees, PointNumber1, PointNumber2);
        }
    }
}
