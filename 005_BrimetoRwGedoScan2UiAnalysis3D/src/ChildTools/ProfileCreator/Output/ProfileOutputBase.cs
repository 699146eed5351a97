/*
 * Shared base for profile writers: subclasses supply the extension and the file creation, and call
 * GetSideTracks to list the neighbouring tracks for the header. Each displayed, non-primary linked
 * track is cut with a plane through the current track centre, normal to the forward direction. It
 * then gets a signed lateral distance, or double.MaxValue when it is unusable. Sorting moves the
 * unusable tracks behind the usable ones, which are returned ordered by signed distance.
 */
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Output
{
    /// <summary>
    /// Holds basic output logic for profiles types
    /// </summary>
    internal abstract class ProfileOutputBase : IProfileOutput
    {
        /// <summary>
        /// Filter rail intersections to sane values
        /// </summary>
        private const double MaxTrackDistance = 1000;

        /// <summary>
        /// Output file extension name
        /// </summary>
        public abstract string Extension { get; }

        /// <summary>
        /// Create an actual profile output file
        /// </summary>
        /// <param name="section">Profile section</param>
        /// <param name="interval">Station interval of the profile</param>
        /// <param name="filename">The output file name</param>
        /// <param name="ct">Cancellation</param>
        /// <returns>Number of points</returns>
        public abstract Task<long> CreateOutputAsync(SdeProfileSection section, StationInterval interval, string filename, CancellationToken ct);

        /// <summary>
        /// Calculates all parallel track intersections.
        /// Call for the own rail track's <see cref="ITrackInfo" />
        /// If an intersection does not exist, it will be removed.
        /// </summary>
        /// <param name="analysis">The 3D analysis</param>
        /// <param name="trackInfo"></param>
        protected static BSplineTrack[] GetSideTracks(IAnalysis3D analysis, ITrackInfo trackInfo)
        {
            var previousTracks = analysis.LinkedTracks.Where(static w => w.IsDisplayed && !w.IsPrimaryTrack).Select(static s => s.Track).ToArray();
            var plane = new Plane3D(trackInfo.TrackCenter, trackInfo.DirectionForward);
            var gauge = trackInfo.Gauge;

            var count = previousTracks.Length;
            // Filled in order while GetSideTrackDistance reads it, so each track is checked only
            // against tracks before it. Unfilled slots hold 0 and rejected slots hold MaxValue,
            // and neither can reject a track.
            var distances = new double[count];
            for (var i = 0; i < count; i++)
            {
                var previousTrack = previousTracks[i];
                distances[i] = GetSideTrackDistance(previousTrack, plane, distances, gauge);
            }

            // Sorts the distances ascending and reorders the tracks with them. Example: [-4.5,
            // MaxValue, 4.2] becomes [-4.5, 4.2, MaxValue], the count below is 2, and the first
            // two tracks are returned, negative side first.
            Array.Sort(distances, previousTracks);

            var sorted = distances.Count(static c => Math.Abs(c) < MaxTrackDistance);
            return previousTracks.Take(sorted).ToArray();
        }

        private static double GetSideTrackDistance(BSplineTrack other, Plane3D sectionPlane, double[] distances, double gauge)
        {
            var point = sectionPlane.Point;

            // Cheap pre-check with the projection of the section point onto the other track;
            // tracks that cannot be projected, or lie beyond the limit or within one gauge, are
            // rejected.
            if (!other.TryProject(true, point, true, out var projected))
            {
                return double.MaxValue;
            }

            var deltaDistance = projected.TrackCenter.Distance2D(point);
            if (deltaDistance > MaxTrackDistance || deltaDistance <= gauge)
            {
                return double.MaxValue;
            }

            // The exact position comes from cutting the other track with the section plane at
            // YAxisCenter, so the distance limits are checked again on this result.
            if (!other.TryIntersect(sectionPlane, RailReferencePoint.YAxisCenter, out var intersected))
            {
                return double.MaxValue;
            }

            // Positive when the other track's centre lies along the current track's right vector, as
            // seen from the section point; the other track's right vector is flipped when that track
            // runs opposite to the current forward direction.
            var orientation = Math.Sign(Vector3D.DotProduct(intersected.DirectionForward, sectionPlane.NormalVector));
            var sign = orientation * Math.Sign(Vector3D.DotProduct(new Vector3D(point, intersected.TrackCenter), intersected.DirectionRight));
            var distance = intersected.TrackCenter.Distance2D(point);
            var trackDistance = sign * distance;
            if (distance > MaxTrackDistance || distance <= gauge)
            {
                return double.MaxValue;
            }

            return IsRelevantTrack(trackDistance, distances, gauge) ? trackDistance : double.MaxValue;
        }

        /// <summary>
        /// Check for side track if it is to close to any other track
        /// </summary>
        /// <param name="distance"></param>
        /// <param name="previousDistances"></param>
        /// <param name="gauge"></param>
        /// <returns></returns>
        private static bool IsRelevantTrack(double distance, double[] previousDistances, double gauge)
        {
            foreach (var prev in previousDistances)
            {
                if (Math.Abs(prev - distance) <= gauge)
                {
                    return false;
                }
            }

            // ReSharper disable once RedundantJumpStatement
            return true;
        }
    }
}
