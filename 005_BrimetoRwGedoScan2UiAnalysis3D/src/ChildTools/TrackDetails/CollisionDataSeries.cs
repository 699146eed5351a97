/*
 * Plots collision test results along the track as two series that share one plot: a line for
 * collision depth and a half-transparent area for collision density. Both series are added to the
 * plot on construction and removed on Dispose. Update rebuilds the two point lists in lockstep, so
 * both use the same internal-station x values. Runs of neighbouring results form a continuous
 * profile. Zero-value points at raster boundaries close each run, so the area drops to zero in
 * gaps.
 */
using OxyPlot;
using OxyPlot.Series;

using Brimeto.Rw.GedoScan2.Core.CollisionTesting;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetails;

internal class CollisionDataSeries : IDisposable
{
    public CollisionDataSeries(string name, OxyColor color, PlotModel plot)
    {
        // A null name becomes an empty string.
        Name = name ?? string.Empty;
        CollisionDepthSeries = TrackDetailsPlotHelper.CreateCollisionDepthSeries();
        CollisionDensitySeries = TrackDetailsPlotHelper.CreateCollisionDensitySeries();
        SetColor(color);

        plot.Series.Add(CollisionDepthSeries);
        plot.Series.Add(CollisionDensitySeries);
    }

    public string Name { get; }

    public AreaSeries CollisionDensitySeries { get; }

    public LineSeries CollisionDepthSeries { get; }

    /// <summary>
    /// IsEmpty and HasData are always opposites.
    /// </summary>
    public bool IsEmpty => CollisionDensity.Count == 0 && CollisionDepth.Count == 0;

    public bool HasData => CollisionDensity.Count > 0 || CollisionDepth.Count > 0;

    private List<DataPoint> CollisionDensity => CollisionDensitySeries.Points;

    private List<DataPoint> CollisionDepth => CollisionDepthSeries.Points;

    public void Clear()
    {
        CollisionDensity.Clear();
        CollisionDepth.Clear();
    }

    public void Update(IEnumerable<CollisionTestResultItem> results, OxyColor col)
    {
        CollisionDepth.Clear();
        CollisionDensity.Clear();
        // Null results leave both series empty and keep the previous fill color.
        if (results == null)
        {
            return;
        }

        SetColor(col);
        foreach (var p in PlottableCollisionResults(results))
        {
            CollisionDepth.Add(p[0]);
            CollisionDensity.Add(p[1]);
        }
    }

    public void Dispose()
    {
        // Both series are removed from whichever plot the density series currently belongs to, and
        // then their points are cleared.
        var pl = CollisionDensitySeries.PlotModel;
        pl.Series.Remove(CollisionDepthSeries);
        pl.Series.Remove(CollisionDensitySeries);
        CollisionDensity.Clear();
        CollisionDepth.Clear();
    }

    private void SetColor(OxyColor col)
    {
        // Only the density fill is colored, at alpha 127 of 255. The depth line's color is left as
        // created.
        CollisionDensitySeries.Fill = OxyColor.FromAColor(127, col);
    }

    /// <summary>
    /// Suppose A and B are neighbours and C is not next to B. The output is then A start at zero, A
    /// peak, B peak, B end at zero, C start at zero, C peak and C end at zero. Empty input yields
    /// no points.
    /// </summary>
    private static IEnumerable<DataPoint[]> PlottableCollisionResults(IEnumerable<CollisionTestResultItem> results)
    {
        CollisionTestResultItem? prev = null;
        foreach (var cur in results)
        {
            if (prev == null)
            {
                yield return CreateDataPoints(cur.RasterStartInternalStation, 0.0, 0.0);
            }
            else if (!cur.IsNeighborOf(prev))
            {
                yield return CreateDataPoints(prev.RasterEndInternalStation, 0.0, 0.0);
                yield return CreateDataPoints(cur.RasterStartInternalStation, 0.0, 0.0);
            }

            yield return CreateDataPoints(cur.PeakInternalStation, cur.CollisionDepth, cur.NumberCollisions);
            prev = cur;
        }

        if (prev != null)
        {
            yield return CreateDataPoints(prev.RasterEndInternalStation, 0.0, 0.0);
        }
    }

    /// <summary>
    /// Index 0 is the depth point and index 1 the density point, both at the same station, which is
    /// how Update splits them.
    /// </summary>
    private static DataPoint[] CreateDataPoints(double internalStation, double collisionDepth, double density)
    {
        return
        [
            new DataPoint(internalStation, collisionDepth),
            new DataPoint(internalStation, density)
        ];
    }
}
