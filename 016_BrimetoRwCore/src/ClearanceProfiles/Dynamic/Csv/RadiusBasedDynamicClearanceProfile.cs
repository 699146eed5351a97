/*
 * Builds a dynamic clearance envelope for one track from a file keyed by radius. The file is
 * parsed into a curvature interpolator, and the shape at curvature zero becomes the static base
 * profile. The curvature interpolator is then resampled along the track into one keyed by station.
 * A file name containing "pantograph", in any letter case, turns on the height lift from the
 * track's pantograph intervals. The combined bounds of all sampled envelopes are computed once and
 * passed to the base class with the base profile and the interpolator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Csv
{
    public sealed class RadiusBasedDynamicClearanceProfile : DynamicClearanceProfileBase2
    {
        public static bool TryLoad(string filename, BSplineTrack track, out IDynamicClearanceProfile dynamicProfile)
        {
            var fi = new FileInfo(filename);
            // A missing file reports failure instead of throwing; the reader is disposed once
            // parsing finishes.
            if (!fi.Exists)
            {
                dynamicProfile = null;
                return false;
            }

            using (TextReader txtReader = fi.OpenText())
            {
                return TryLoad(txtReader, filename, track, out dynamicProfile);
            }
        }

        internal static bool TryLoad(TextReader reader, string filename, BSplineTrack track, out IDynamicClearanceProfile dynamicProfile)
        {
            dynamicProfile = null;

            // A null track or a file that does not parse returns false with a null profile. A
            // curvature range that does not span zero, or a pantograph file on a track without
            // pantograph intervals, throws instead.
            if (track == null) return false;
            if (!RadiusBasedClearanceLoader.TryLoadCurvatureInterpolator(reader, out var curvatureInterpolator)) return false;

            var minK = curvatureInterpolator.EnumerateXs().Min();
            var maxK = curvatureInterpolator.EnumerateXs().Max();
            EnsureValidCurvatureRange(minK, maxK);

            // The envelope interpolated at curvature 0, i.e. on straight track, serves as the
            // static base profile.
            var innerBaseProfile = CreateInnerBaseProfile(curvatureInterpolator.InterpolatePoints(0), filename);
            List<PantographHeightElement> pantographHeights = null;
            if (filename.ToLowerInvariant().Contains("pantograph"))
            {
                pantographHeights = track.Metadata.IntervalItems.OfType<PantographHeightElement>().ToList();

                // An empty list would leave every envelope without its lift, so this case is
                // rejected outright.
                if (pantographHeights.Count == 0)
                    throw new InvalidOperationException(
                        "The section(s) are not based on the pantograph-enabled alignment. Please re-create the sections using the pantograph alignment.");
            }

            var localStationBasedInterpolator = RadiusBasedClearanceLoader.ConvertRadiusToLocalStationInterpolator(
                curvatureInterpolator, track, pantographHeights);

            dynamicProfile = Create(innerBaseProfile, localStationBasedInterpolator, filename);
            return true;
        }

        private static void EnsureValidCurvatureRange(double minK, double maxK)
        {
            // Passes only when the keys include both signs, so that curvature 0 lies inside the
            // interpolated range.
            if (minK < 0 && 0 < maxK) return;

            var msg = $"Insufficient curvature range: [{minK} : {maxK}]. Should be something like [-20000:+20000]";
            throw new InvalidDataException(msg);
        }

        // Static part of the loaded clearance profile (not the dynamic part)
        private static IClearanceProfile CreateInnerBaseProfile(IEnumerable<Point2D> points, string filename)
        {
            var coords = points.Select(s=>s.ToArray()).ToArray();
            return StraightLinesClearanceProfile.Create(filename, coords);
        }

        public static RadiusBasedDynamicClearanceProfile Create(
                IClearanceProfile clearanceProfile,
                LinearVerticesInterpolation interpolator,
                string filename,
                string name = null)
        {
            if (clearanceProfile == null) throw new ArgumentNullException(nameof(clearanceProfile));
            if (interpolator == null) throw new ArgumentNullException(nameof(interpolator));
            if (string.IsNullOrWhiteSpace(filename)) throw new ArgumentNullException(nameof(filename));

            // Example: a filename of "profiles/gauge.csv" with no name given yields the name
            // "gauge".
            if (string.IsNullOrWhiteSpace(name)) name = Path.GetFileNameWithoutExtension(filename);

            var extendedBounds = GetExtendedBounds(interpolator);
            return new RadiusBasedDynamicClearanceProfile(
                clearanceProfile,
                interpolator,
                extendedBounds,
                filename,
                name);
        }

        private static Bounds2D GetExtendedBounds(LinearVerticesInterpolation interpolator)
        {
            var extendedBounds = default(Bounds2D);
            // Visits every station key and widens the bounds by each envelope there, so the result
            // covers the whole track, pantograph lifts included.
            foreach (var localStation in interpolator.EnumerateXs())
            {
                var castPoints = interpolator.InterpolatePoints(localStation);
                extendedBounds = extendedBounds.Including(castPoints);
            }

            return extendedBounds;
        }

        private RadiusBasedDynamicClearanceProfile(
            IClearanceProfile clearanceProfile,
            LinearVerticesInterpolation pointsInterpolator,
            Bounds2D extendedBounds,
            string filename, string name)
            : base(clearanceProfile, pointsInterpolator, extendedBounds, filename, name)
        {
        }
    }
}
