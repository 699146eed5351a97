/*
 * Selects points like the dynamic selector, but from one fixed linearized profile read once at
 * construction, so every track position uses the same vertex list and PointCount is its length.
 */
using System;
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.GedoScan2.Core.TrainCollisionTest.Internal
{
    /// <summary>
    /// Clearance point selector for static clearance data.
    /// (e.g. only one clearance image pair)
    /// </summary>
    internal sealed class StaticClearancePointSelector : IClearancePointSelector
    {
        private readonly double[][] _points;

        public StaticClearancePointSelector(IClearanceProfile clearance)
        {
            // Station-dependent profiles are rejected with an ArgumentException that carries the
            // profile's ToString text.
            if (clearance is IDynamicClearanceProfile)
            {
                throw new ArgumentException(clearance.ToString());
            }

            _points = clearance.Linearized;
            PointCount = _points.Length;
        }

        public int PointCount { get; }

        public int PointIndex { get; set; }
        public Point3D Select(ILocalTrackInfo ti)
        {
            // PointIndex must stay below PointCount, and each selected vertex is offset right,
            // then up, from the track centre.
            double[] point = _points[PointIndex];

            double p0 = point[0];
            double p1 = point[1];
            return ti.TrackCenter + p0 * ti.DirectionRight + p1 * ti.DirectionUpwards;
        }
    }
}
