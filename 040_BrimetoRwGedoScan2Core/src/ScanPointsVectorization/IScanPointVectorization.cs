/*
 * Asynchronously turns a read-only list of 2D scan points into polylines, taking an integer
 * progress reporter and a cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Rw.Core.VectorMath;
using System.Collections.Generic;

namespace Brimeto.Rw.GedoScan2.Core.ScanPointsVectorization
{
    public interface IScanPointVectorization
    {
        Task<IList<IPolyLine2D>> CreatePolyLinesAsync(IReadOnlyList<Point2D> points, IProgress<int> progressCallback, CancellationToken ct);
    }
}
