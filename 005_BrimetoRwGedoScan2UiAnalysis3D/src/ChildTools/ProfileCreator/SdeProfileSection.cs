/*
 * Cuts a thin slice out of a set of point sets. CreateFilterResult wraps the sets in one Cloud and
 * builds a box filter from the station interval's oriented bounding box, and the section owns both
 * until Dispose. CreateCloudFromFilter copies the points inside the box into a new cloud for
 * export. MapFromWorldToProfile streams the same points as lateral, height and chainage offset
 * from the chosen station.
 */
using System.Runtime.CompilerServices;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.Core.InversePointCloudTransform;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.Core.Utils;
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator
{
    internal sealed class SdeProfileSection : IDisposable
    {
        private readonly Cloud _all;
        private readonly FilterByBox _filter;
        /// <summary>
        /// Maps world points into track-local coordinates. It comes from the same interval as the
        /// box, so both cover the same stretch of track.
        /// </summary>
        private readonly InverseAffineTransformCache _map;
        private readonly double _targetLocalChainage;
        private readonly double _halfProfileThickness;

        internal static SdeProfileSection CreateFilterResult(IMergeablePointSet[] pointSets, StationInterval si)
        {
            var obb = si.OrientedBoundingBox;

            var cloud = new Cloud(pointSets);
            var filter = SdeFactory.CreateFilterByBox(obb.Origin.ToArray(), obb.Axis1.ToArray(), obb.Axis2.ToArray(), obb.Axis3.ToArray());

            return new SdeProfileSection(cloud, filter, si);
        }

        private SdeProfileSection(Cloud all, FilterByBox filter, StationInterval stationInterval)
        {
            _all = all ?? throw new ArgumentNullException(nameof(all));
            _filter = filter ?? throw new ArgumentNullException(nameof(filter));
            _map = stationInterval.InverseAffineTransformCache;
            _targetLocalChainage = stationInterval.TrackInfo.LocalStation;
            _halfProfileThickness = stationInterval.HalfProfileThickness;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private ScanSectionPoint MapScanPointFunction(CustomFilterPoint p)
        {
            // Shifts the luminance into the high byte of a 16-bit value, so 200 becomes 51200; the
            // cast drops any bits above 16.
            var i = (ushort)(p.Luminance << 8);

            var point = new Point3D(p.X, p.Y, p.Z);
            var local = _map.Transform(point);
            // Signed distance along the track from the target station; MapFromWorldToProfile
            // compares its absolute value with the half thickness.
            var deltaChainage = (float)(local.LocalChainage - _targetLocalChainage);
            return new ScanSectionPoint((float) local.Lateral, (float) local.Height, deltaChainage, i);
        }

        /// <summary>
        /// Create a new sde cloud containing points in the volume of interest.
        /// </summary>
        /// <returns>The produced point cloud is temporary and should be disposed after use.</returns>
        public Cloud CreateCloudFromFilter(ProgressionDelegate? callback = null)
        {
            // The bounding box the filter reports is not needed, so it is disposed at once; the
            // caller owns the returned cloud and must dispose it.
            var cloud = new Cloud(_all, [_filter], default, out var newBoundingbox, callback);
            newBoundingbox?.Dispose();
            return cloud;
        }

        public void Dispose()
        {
            _all.Dispose();
            _filter.Dispose();
        }

        public IEnumerable<ScanSectionPoint> MapFromWorldToProfile()
        {
            // This is an iterator method, so these settings are read on the first MoveNext rather
            // than when the method is called, and they hold for the whole enumeration.
            double limitRight = AppSettings.Default.LimitScanPointsRight;
            double limitLeft = AppSettings.Default.LimitScanPointsLeft;
            double limitBottom = AppSettings.Default.LimitScanPointsBottom;
            double limitTop = AppSettings.Default.LimitScanPointsTop;

            using var pointIterator = new FilterByBoxIterator<ScanSectionPoint>(_filter, _all, MapScanPointFunction);
            foreach (var points in pointIterator.EnumerateChunks())
            {
                // Keeps points no farther than the half thickness from the station, inclusive:
                // with 0.1, offsets of -0.1 and 0.05 stay and 0.15 is dropped.
                var filtered = points.Where(w => Math.Abs(w.DeltaChainage) <= _halfProfileThickness);
                // The on/off setting is read again for every chunk, while the bounds above stay
                // fixed; all four bounds are inclusive.
                if (AppSettings.Default.LimitScanPoints)
                    filtered = filtered.Where(p => p.Lateral >= limitLeft && p.Lateral <= limitRight &&
                                                   p.Height >= limitBottom && p.Height <= limitTop);

                foreach (var p in filtered)
                    yield return p;
            }
        }
    }
}
