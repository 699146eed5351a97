/*
 * Turns one vertex of a station-dependent clearance profile into a world point at a given track
 * position. The constructor fixes PointCount from the profile at mid-track. Callers then set
 * PointIndex and call Select for each position, and each call re-reads the linearized profile at
 * that position's local station.
 */
using System;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.GedoScan2.Core.TrainCollisionTest.Internal
{
    /// <summary>
    /// Clearance point selector for sample-dependent clearance data.
    /// (e.g. several thousands pairs of inner/outer clearance images, depending on where the clearance is located)
    /// </summary>
    internal sealed class DynamicClearancePointSelector : IClearancePointSelector
    {
        /// <summary>Clearance (from .rw3d.pc file).</summary>
        private readonly IDynamicClearanceProfile _clearance;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="clearance">Infrastructure clearance.</param>
        /// <param name="track">Track.</param>
        /// <exception cref="ArgumentOutOfRangeException">Dynamic clearance sample station index out of range.</exception>
        public DynamicClearancePointSelector(IDynamicClearanceProfile clearance, BSplineTrack track)
        {
            _clearance = clearance;
            // Midpoint of the local station range: stations 100 and 300 give 200, and only the
            // length of that one sample sets PointCount.
            double midStation = (0.5 * track.LocalBeginStation + 0.5 * track.LocalEndStation);
            PointCount = clearance.GetLinearizedProfileForRendering(midStation).Length;
        }

        /// <summary>
        /// Amount of images in each infrastructure clearance image pair (outline and blockouts).
        /// </summary>
        /// <value>Integer.</value>
        public int PointCount { get; }

        /// <summary>
        /// Clearance image index.
        /// </summary>
        /// <value>Integer.</value>
        public int PointIndex { get; set; }

        /// <summary>
        /// Convert the local clearance (right, up) in meters to global coordinates.
        /// </summary>
        /// <param name="ti">Project track information (with synchronized track data).</param>
        /// <returns>3D point.</returns>
        public Point3D Select(ILocalTrackInfo ti)
        {
            // PointIndex must be below the length of the profile at this station, otherwise the
            // index access throws.
            double[] point = _clearance.GetLinearizedProfileForRendering(ti.LocalStation)[PointIndex];

            double p0 = point[0];
            double p1 = point[1];
            // For point (0.8, 2.5) the result lies 0.8 along the right direction and 2.5 along the
            // up direction from the track centre.
            return ti.TrackCenter + p0 * ti.DirectionRight + p1 * ti.DirectionUpwards;
        }
    }
}
