/*
 * Describes a clearance outline in the track cross-section: its vertex lists, bounds, source file
 * and name, plus queries for point containment and distance at a local chainage, a bounding box
 * along a track stretch, and the outline as 2D segments.
 */
using Brimeto.Rw.Core.Track;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.ClearanceProfiles
{
    public interface IClearanceProfile
    {
        /// <summary>
        /// Raw outline vertices, one array per point; the Norravia builder reads each one as a
        /// Point2D and relies on simulated vertices having the same order.
        /// </summary>
        double[][] Points { get; }

        double[][] Linearized { get; }

        /// <summary>
        /// The starting value that the Norravia merge widens with every merged vertex set.
        /// </summary>
        Bounds2D Bounds { get; }

        string Filename { get; }

        string Name { get; }

        int TotalWindingNumber { get; }

        /// <summary>
        /// Determines whether a point is within the clearance profile.
        /// </summary>
        /// <param name="x">X-Ordinate</param>
        /// <param name="y">Y-Ordinate</param>
        /// <param name="localChainage">local chainage along the track position of the profile</param>
        /// <returns>is the point inside the profile?</returns>
        bool IsPointInside(double x, double y, double localChainage);

        OrientedBoundingBox3D ComputeOientedBoundingBoxAlongTrack(
            BSplineTrack track, 
            ILocalTrackInfo from, 
            ILocalTrackInfo to, 
            double tolerance);

        /// <summary>
        /// The distance to the cliearance profile
        /// </summary>
        /// <param name="x">X-Ordinate</param>
        /// <param name="y">Y-Ordinate</param>
        /// <param name="localChainage">local chainage along the track position of the profile</param>
        /// <returns></returns>
        double ComputeDistanceToProfile(double x, double y, double localChainage);

        IEnumerable<ISegment2D> GetStaticSegments();
    }
}
