/*
 * Internal selector over PointCount clearance points. PointIndex chooses one of them, and Select
 * yields a 3D point for the given local track info.
 */
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.TrainCollisionTest.Internal;

namespace Brimeto.Rw.GedoScan2.Core.TrainCollisionTest.Internal
{
    internal interface IClearancePointSelector
    {
        int PointCount { get; }
        int PointIndex { get; set; }
        Point3D Select(ILocalTrackInfo ti);
    }
}
