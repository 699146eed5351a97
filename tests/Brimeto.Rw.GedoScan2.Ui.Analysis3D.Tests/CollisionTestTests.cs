/*
 * Runs the collision test the way its tool does, in sections. Track partitions are prepared first,
 * and then each pair of neighbouring boundaries is tested and the points are gathered from the
 * returned clouds. Each test writes a synthetic scan into an SDE database opened in its own
 * temporary directory; the constructor creates it, and Dispose closes the context and deletes the
 * directory. The checks cover a box profile against points inside, beside, above and beyond the
 * station range, border points between sections in a curve counted exactly once, and a range
 * shorter than a metre.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.CollisionTesting;
using Brimeto.Sde;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.Tests;

/// <summary>
/// Joins the shared SDE fixture collection, so xUnit runs these tests one after another with the
/// other tests of that collection instead of in parallel.
/// </summary>
[Collection(SdeFixture.Name)]
public sealed class CollisionTestTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own temporary directory.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("collision-tests").FullName;
    private readonly SdeContext _context;

    public CollisionTestTests()
    {
        _context = SdeFixture.Open(_dir);
    }

    public void Dispose()
    {
        // The context is disposed before its directory and everything in it is deleted.
        _context.Dispose();
        Directory.Delete(_dir, true);
    }

    /// <summary>A straight level track running north along the Y axis from 0 to 200.</summary>
    private static BSplineTrack StraightTrack()
    {
        // 41 points 5 m apart put the centre line on X 0 and Z 0, from Y 0 to Y 200.
        var data = Enumerable.Range(0, 41)
            .Select(i => new TrackDataPoint(0, 5.0 * i, 0, 0, 1.435, Side.Left, Side.Left))
            .ToList();
        var local = new LocalBSplineTrack(data, BSplineTrackSource.Brimeto, 1.435, 1.5, 0, double.NaN);
        // The chainage line assigns 1000 to 1200 over the same points.
        return new BSplineTrack(local, new ChainageLine(data.Select(d => d.GetPoint()), 1000, 1200));
    }

    [Fact]
    public async Task PointsInsideTheProfileAlongTheStationRangeCollideAndNoOthers()
    {
        BSplineTrack track = StraightTrack();
        // a box 4 m wide and 5 m high above the track
        IClearanceProfile profile = StraightLinesClearanceProfile.Create("box", new List<double[]>
        {
            new[] { -2.0, 0.0 }, new[] { -2.0, 5.0 }, new[] { 2.0, 5.0 }, new[] { 2.0, 0.0 },
        });
        // Scan points are (X, Y, Z) tuples, the same order the curve test builds from Point3D.
        ScanId scan = SdeFixture.WriteScan(_context.Database,
            (0.5, 45, 1.0), (-1.0, 62, 3.0), // inside
            (3.0, 50, 1.0), (0.0, 52, 7.0), // beside and above
            (0.0, 150, 1.0)); // in the profile, but beyond the station range
        // The tested range runs 40 to 70 m past the internal begin, so the point at Y 150 lies
        // outside it.
        double start = track.InternalBeginStation + 40;
        double end = track.InternalBeginStation + 70;

        // the sectioned run of the collision tool (RunCollisionTestCommand)
        var test = new CollisionTest(new IMergeablePointSet[] { scan }, track, start, end, profile, true, new Progress<int>(), CancellationToken.None);
        // A 10 m section size splits the 30 m range into the sections 40-50, 50-60 and 60-70.
        double[] parts = await test.PrepareTrackPartitionsAsync(10.0);
        var collisions = new List<Point3D>();
        for (int i = 1; i < parts.Length; i++)
        {
            using Cloud? cloud = await test.RunPartialCollisionTestAsync(parts[i - 1], parts[i]);
            // A section may return no cloud or an empty one; points are read only from clouds that
            // hold some.
            if (cloud is { PointCount: > 0 })
                collisions.AddRange(Points(cloud));
        }

        // Only Y 45 and 62 remain: X 3 lies beyond the ±2 m sides of the box, Z 7 lies above its 5
        // m top, and Y 150 lies beyond the range.
        Assert.Equal(new[] { 45.0, 62.0 }, collisions.Select(p => p.Y).OrderBy(y => y));
        Assert.NotEmpty(test.AllCollisionItems);
        Assert.NotEmpty(test.CollisionClusters);
    }

    [Fact]
    public async Task PointsAtTheBorderOfTwoSectionsInACurveCollideOnce()
    {
        // a curve of radius 100 m
        var data = Enumerable.Range(0, 41)
            .Select(i => new TrackDataPoint(100 - 100 * Math.Cos(0.05 * i), 100 * Math.Sin(0.05 * i), 0, 0, 1.435, Side.Left, Side.Left))
            .ToList();
        var local = new LocalBSplineTrack(data, BSplineTrackSource.Brimeto, 1.435, 1.5, 0, double.NaN);
        var track = new BSplineTrack(local, new ChainageLine(data.Select(d => d.GetPoint()), 1000, 1200));
        IClearanceProfile profile = StraightLinesClearanceProfile.Create("box", new List<double[]>
        {
            new[] { -2.0, 0.0 }, new[] { -2.0, 5.0 }, new[] { 2.0, 5.0 }, new[] { 2.0, 0.0 },
        });
        // the sections are 40-50, 50-60 and 60-70; points on both sides of the track around 50
        var points = new List<(double X, double Y, double Z)>();
        // Stations step by 0.05 across the 50 m boundary between the first two sections.
        for (double s = 49.75; s <= 50.25; s += 0.05)
        {
            var info = track.EvaluateAtLocalStation(track.LocalTrack.LocalBeginStation + s);
            foreach (double lateral in new[] { -1.8, 1.8 })
            {
                // Points sit 1.8 m to the left and right of the centre and 1 m up, inside the ±2 m
                // box and measured in the curve's own frame at that station.
                Point3D p = info.TrackCenter + info.DirectionRight * lateral + info.DirectionUpwards * 1.0;
                points.Add((p.X, p.Y, p.Z));
            }
        }
        ScanId scan = SdeFixture.WriteScan(_context.Database, points.ToArray());
        double start = track.InternalBeginStation + 40;
        double end = track.InternalBeginStation + 70;

        var test = new CollisionTest(new IMergeablePointSet[] { scan }, track, start, end, profile, true, new Progress<int>(), CancellationToken.None);
        double[] parts = await test.PrepareTrackPartitionsAsync(10.0);
        long found = 0;
        for (int i = 1; i < parts.Length; i++)
        {
            using Cloud? cloud = await test.RunPartialCollisionTestAsync(parts[i - 1], parts[i]);
            found += cloud?.PointCount ?? 0;
        }

        // The sum over all sections equals the number of points written, so no border point is
        // lost or counted in both adjoining sections.
        Assert.Equal(points.Count, found);
        // The collision items report the same total as the clouds.
        Assert.Equal(points.Count, test.AllCollisionItems.Sum(item => item.NumberCollisions));
    }

    [Fact]
    public async Task ARangeShorterThanOneMetreIsTested()
    {
        BSplineTrack track = StraightTrack();
        IClearanceProfile profile = StraightLinesClearanceProfile.Create("box", new List<double[]>
        {
            new[] { -2.0, 0.0 }, new[] { -2.0, 5.0 }, new[] { 2.0, 5.0 }, new[] { 2.0, 0.0 },
        });
        ScanId scan = SdeFixture.WriteScan(_context.Database, (0.5, 40.2, 1.0));
        double start = track.InternalBeginStation + 40;
        // The range is only 0.5 m long, well under the 10 m section size.
        double end = track.InternalBeginStation + 40.5;

        var test = new CollisionTest(new IMergeablePointSet[] { scan }, track, start, end, profile, true, new Progress<int>(), CancellationToken.None);
        double[] parts = await test.PrepareTrackPartitionsAsync(10.0);

        // Even so, partitioning yields two boundaries, that is one section, and that section finds
        // the point at 40.2.
        Assert.Equal(2, parts.Length);
        using Cloud? cloud = await test.RunPartialCollisionTestAsync(parts[0], parts[1]);
        Assert.Equal(1, cloud?.PointCount);
    }

    /// <summary>
    /// Copies every point of a cloud into a list through a custom filter whose callback reads each
    /// buffer batch and asks to continue.
    /// </summary>
    private static IEnumerable<Point3D> Points(Cloud cloud)
    {
        var points = new List<Point3D>();
        using var filter = new FilterCustom((buffer, count) =>
        {
            for (long i = 0; i < count; ++i)
                points.Add(new Point3D(buffer[i].X, buffer[i].Y, buffer[i].Z));
            return SdeCallbackResult.Continue;
        });
        using var all = new Cloud(cloud, filter);
        // The count is read only for its effect of running the filter over the cloud, which fills
        // the list; the value itself is discarded.
        _ = all.PointCount;
        return points;
    }
}
