/*
 * Vectorizes scan points by Delaunay-triangulating them on a worker thread and returning concave
 * hull groups as polylines. Inner hull groups are preferred, and the outer hull groups are used
 * only when no inner group is found. Each hull shape is wrapped in an adapter that exposes it
 * through the polyline interface.
 */
using Brimeto.Rw.Core.Hull;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Plugins;

namespace Brimeto.Rw.GedoScan2.Core.ScanPointsVectorization;

public sealed class DelaunayConcaveHullVectorization : IScanPointVectorization
{
    /// <summary>
    /// vectorizationFactor must be strictly positive; it is passed to both hull enumerations.
    /// </summary>
    public DelaunayConcaveHullVectorization(double vectorizationFactor)
    {
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(vectorizationFactor, 0);
        VectorizationFactor = vectorizationFactor;
    }

    public double VectorizationFactor { get; }

    public async Task<IList<IPolyLine2D>> CreatePolyLinesAsync(IReadOnlyList<Point2D> points,
        IProgress<int> progressCallback, CancellationToken ct)
    {
        var delaunay = await Task.Run(() => DelaunayTriangulation.Create(points, progressCallback, ct), ct)
            .ConfigureAwait(false);

        var innerHull = new List<IPolyLine2D>();

        foreach (var shape in delaunay.EnumerateInnerConcaveHullGroups(0, 2, VectorizationFactor, false))
        {
            innerHull.Add(new ConcaveHullPolyLine(shape));
        }

        // Returning here means inner and outer groups are never mixed in one result.
        if (innerHull.Count > 0)
        {
            return innerHull;
        }

        foreach (var shape in delaunay.EnumerateOuterConcaveHullGroups(VectorizationFactor, false))
        {
            innerHull.Add(new ConcaveHullPolyLine(shape));
        }

        return innerHull;
    }

    /// <summary>
    /// Forwards to the hull shape; Points calls ToPolyLine on every access rather than storing a
    /// result.
    /// </summary>
    private sealed class ConcaveHullPolyLine : IPolyLine2D
    {
        private readonly IConcaveHullShape _shape;

        public ConcaveHullPolyLine(IConcaveHullShape shape)
        {
            _shape = shape ?? throw new ArgumentNullException(nameof(shape));
        }

        public int PointCount => _shape.NumberOfDistinctPoints;

        public IEnumerable<Point2D> Points => _shape.ToPolyLine();
    }
}
