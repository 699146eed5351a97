/*
 * Extends a clearance profile with queries that change along the track: the outline, its segments
 * and the throw offset at a given local chainage.
 */
using System.Collections.Generic;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic
{
    public interface IDynamicClearanceProfile : IClearanceProfile
    {
        /// <summary>
        /// Gets the linearized clearance profile at the given chainage.
        /// </summary>
        /// <param name="localChainage">the local chainage ok the point of interest</param>
        /// <returns>the linearized clearance profile</returns>
        double[][] GetLinearizedProfileForRendering(double localChainage);

        /// <summary>
        /// Chainage-dependent counterpart of GetStaticSegments.
        /// </summary>
        IEnumerable<ISegment2D> GetDynamicSegments(double localChainage);

        DynamicClearanceOffset GetThrow(double localChainage);
    }
}
