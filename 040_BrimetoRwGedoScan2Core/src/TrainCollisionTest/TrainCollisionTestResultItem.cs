/*
 * Holds the outcome of one collision test station: the two track positions, the profiles, the
 * intersection polygons and the measured area, depth, radii and track spacing. The station values
 * are read from the stored track infos on each access. The compared profile is stored as [x, y]
 * pairs rather than as points.
 */
namespace Brimeto.Rw.GedoScan2.Core.TrainCollisionTest
{
#nullable enable
    using Brimeto.Rw.Core.ClearanceProfiles;
    using Brimeto.Rw.Core.Track;
    using Brimeto.Rw.Core.VectorMath;
    using Brimeto.Rw.Core.VectorMath.Geometry;

    public class TrainCollisionTestResultItem
    {
        public TrainCollisionTestResultItem(ITrackInfo primaryTrackInfo, ITrackInfo comparedTrackInfo, IClearanceProfile referenceProfile, 
                                            Point2D[] comparedProfile, Polygon2D[] intersectionPolygons, 
                                            double area, double depth, double primaryRadius, double comparedRadius,
                                            CoordinateOffset offset3D, CoordinateOffset offsetHorizontal)
        {
            PrimaryTrackInfo = primaryTrackInfo;
            ComparedTrackInfo = comparedTrackInfo;
            ReferenceProfile = referenceProfile;
            IntersectionPolygons = intersectionPolygons;
            CollisionArea = area;
            CollisionDepth = depth;
            PrimaryRadius = primaryRadius;
            ComparedRadius = comparedRadius;
            // Only the lateral part of each offset is kept, and its sign is dropped, so a compared
            // track on either side gives the same spacing.
            TrackDistance3D = Math.Abs(offset3D.Lateral);
            TrackDistanceHorizontal = Math.Abs(offsetHorizontal.Lateral);
            ComparedProfile = ConvertPoint2DArrayToDoubleArray(comparedProfile);
        }

        public ITrackInfo PrimaryTrackInfo { get; }
        public ITrackInfo ComparedTrackInfo { get; }
        /// <summary>
        /// These are derived from the track infos at each read, not stored.
        /// </summary>
        public double PrimaryInternalStation => PrimaryTrackInfo.InternalStation;
        public Station PrimaryStation => PrimaryTrackInfo.GlobalStation;
        public Station ComparedStation => ComparedTrackInfo.GlobalStation;
        public Polygon2D[] IntersectionPolygons { get; }
        public IClearanceProfile ReferenceProfile { get; }
        public double CollisionArea { get; }
        public double CollisionDepth { get; }
        public double PrimaryRadius { get; }
        public double ComparedRadius { get; }
        public double TrackDistance3D { get; }
        public double TrackDistanceHorizontal { get; }
        public double[][] ComparedProfile { get; }

        public static double[][] ConvertPoint2DArrayToDoubleArray(Point2D[] points)
        {
            // Example: [(1, 2), (3, 4)] becomes [[1, 2], [3, 4]]. An empty input gives an empty
            // array, and a null input throws when Length is read.
            var dataPoints = new double[points.Length][];

            for (int index = 0; index < points.Length; index++)
            {
                double[] values = { points[index].X, points[index].Y };
                dataPoints[index] = values;
            }

            return dataPoints;
        }
    }
#nullable disable
}
