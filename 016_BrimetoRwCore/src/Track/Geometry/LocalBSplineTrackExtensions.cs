/*
 * Estimates curvature along a local spline track and cuts sub-tracks by local chainage. Both
 * curvature methods first use a design horizontal element (line, circular arc or clothoid) that
 * contains the chainage. Only when there is none do they fall back to geometry: the estimate uses
 * the change in heading across a window, and the derivation reads the spline's own curvature at
 * one point. Cutting converts the chainage bounds to parametric locations, takes a section, and
 * then moves the bounds inward until the section's stations fit.
 */
using System;
using System.Linq;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Track.Geometry
{
    public static class LocalBSplineTrackExtensions
    {
        public static double EstimateCurvatureAtLocalChainage(this LocalBSplineTrack track, double localChainage, double arcLength)
        {
            if (track == null)
                throw new ArgumentNullException(nameof(track));

            // The chainage must lie within the track's begin and end stations, inclusive.
            if ((localChainage < track.LocalBeginStation) || (localChainage > track.LocalEndStation))
                throw new ArgumentOutOfRangeException(nameof(localChainage));

            // Design curvature, when present, is returned before arcLength is used, but arcLength
            // is still checked first.
            if (arcLength < 0.1)
                throw new ArgumentOutOfRangeException(nameof(arcLength), "arcLength < 0.1");

            // use curvature from design (if available)
            if (track.TryGetDesignCurvature(localChainage, out double designCurvature))
                return designCurvature;

            // calculate curvature from given track
            var halfArcLength = arcLength / 2;
            // The window is clipped at the track ends, and the divisor uses the clipped length.
            // For example, chainage 2 with arcLength 10 on a track starting at 0 gives a window
            // from 0 to 7 and a divisor of 7.
            var localStationBegin = Math.Max(localChainage - halfArcLength, track.LocalBeginStation);
            var localStationEnd = Math.Min(localChainage + halfArcLength, track.LocalEndStation);
            var eTBegin = track.LocalChainage2Parametric(localStationBegin);
            var eTEnd = track.LocalChainage2Parametric(localStationEnd);

            var directionBegin = track.EvaluateAtParametric(eTBegin).DirectionForward;
            var directionEnd = track.EvaluateAtParametric(eTEnd).DirectionForward;
            // Curvature is the negated signed angle between the two forward directions divided by
            // the window length. For example, a heading change of 0.01 rad over 10 m gives a
            // magnitude of 0.001 per metre, which is a radius of 1000 m.
            return -Vector3D.SignedAngle2D(directionBegin, directionEnd) / (localStationEnd - localStationBegin);
        }

        /// <summary>
        /// Null-propagation means a missing track, design correction or element list ends in false
        /// with NaN, just as when no element matches. When several elements contain the chainage,
        /// the first one in the list wins.
        /// </summary>
        private static bool TryGetDesignCurvature(this LocalBSplineTrack track, double localChainage, out double curvature)
        {
            var correction = track?.GetDesignProjectionCorrection();
            var htrackElements = correction?.HorizontalTrackElements;
            var foundByType = htrackElements?.Where(w => (w.Type == HorizontalTrackElementType.Line) || (w.Type == HorizontalTrackElementType.CircularArc) || (w.Type == HorizontalTrackElementType.Clothoid));
            var foundByRange = foundByType?.Where(w => w.Contains(localChainage));
            var found = foundByRange?.FirstOrDefault();
            if (found == null)
            {
                curvature = double.NaN;
                return false;
            }

            curvature = found.InterpolateCurvature(localChainage);
            return true;
        }

        public static double DeriveCurvatureAtLocalChainage(this LocalBSplineTrack track, double localChainage)
        {
            if (track == null)
                throw new ArgumentNullException(nameof(track));

            if ((localChainage < track.LocalBeginStation) || (localChainage > track.LocalEndStation))
                throw new ArgumentOutOfRangeException(nameof(localChainage));

            // use curvature from design (if available)
            if (track.TryGetDesignCurvature(localChainage, out double designCurvature))
                return designCurvature;

            var eT = track.LocalChainage2Parametric(localChainage);
            // Only the curvature output of the spline evaluation is used; the evaluated point is
            // discarded.
            track.ReferenceSpline.EvaluateAtParametric(eT, out Vector3D _, out double currvature);
            return currvature;
        }

        /// <summary>
        /// Bounds are first clamped to the track's range. The cut is then made at the parametric
        /// locations of those stations. Because the section's own stations can fall slightly
        /// outside [localMin, localMax], each bound steps 0.01 inward and the section is rebuilt
        /// until it fits. Every retry recomputes the whole section. The track argument is not
        /// null-checked.
        /// </summary>
        public static LocalBSplineTrack CutLocalBSplineTrack(this LocalBSplineTrack track, double localMin, double localMax)
        {
            var localMinImproved = Math.Max(track.LocalBeginStation, localMin);
            var localMaxImproved = Math.Min(track.LocalEndStation, localMax);
            var info1 = track.EvaluateAtLocalStation(localMinImproved);
            var info2 = track.EvaluateAtLocalStation(localMaxImproved);
            var eTmin = info1.ParametricSplineLocation;
            var eTmax = info2.ParametricSplineLocation;

            const double step = 0.01;

            var r = LocalBSplineTrackSplitting.GetSection(track, eTmin, eTmax);

            while (r.LocalBeginStation < localMin)
            {
                localMinImproved += step;
                var info = track.EvaluateAtLocalStation(localMinImproved);
                eTmin = info.ParametricSplineLocation;
                r = LocalBSplineTrackSplitting.GetSection(track, eTmin, eTmax);
            }

            while (r.LocalEndStation > localMax)
            {
                localMaxImproved -= step;
                var info = track.EvaluateAtLocalStation(localMaxImproved);
                eTmax = info.ParametricSplineLocation;
                r = LocalBSplineTrackSplitting.GetSection(track, eTmin, eTmax);
            }

            return r;
        }
    }
}
