/*
 * Tests RailClassificationJob and RailClassificationSleeperGroup. Engine start-up without a
 * licence fails. A full rail classification of a track bed along a straight 20 m track gives every
 * point a class and finds one group of 10 sleepers. Sleeper grouping merges projections that lie
 * close together. Each test instance uses its own temporary folder for the cloud database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.eCognition.Engine;
using Brimeto.eCognition.Engine.Tests;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.eCognition.Rail;
using Xunit;

namespace Brimeto.Rw.eCognition.Tests;

// The stand-in engine keeps one state per process, so these tests run one after another in one class.
public sealed class RailClassificationJobTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("ecog-rail-tests").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>A straight, level track running north from (0, 0, 0) to (0, 20, 0).</summary>
    private static BSplineTrack StraightTrack()
    {
        var data = Enumerable.Range(0, 5)
            .Select(i => new TrackDataPoint(0, 5.0 * i, 0, 0, 1.435, Side.Left, Side.Left))
            .ToList();
        var local = new LocalBSplineTrack(data, BSplineTrackSource.Brimeto, 1.435, 1.5, 0, double.NaN);
        return new BSplineTrack(local, new ChainageLine(data.Select(d => new Point3D(d.Easting, d.Northing, d.Elevation)), 0, 20));
    }

    /// <summary>Ballast below the track, 10 sleepers 0.6 apart on it and the two rails on top.</summary>
    private static IEnumerable<(double X, double Y, double Z)> TrackBed()
    {
        // There are 108 ballast points in three rows at z = -0.5, and 30 sleeper points at z =
        // -0.25, three across for each of 10 sleepers from y = 6.0, 0.6 apart. There are also 36
        // rail points, 18 per rail at z = 0, so 174 points in all.
        foreach (double x in new[] { -1.0, 0.0, 1.0 })
            for (int i = 0; i < 36; i++)
                yield return (x, 1.25 + 0.5 * i, -0.5);
        for (int s = 0; s < 10; s++)
            foreach (double x in new[] { -0.5, 0.0, 0.5 })
                yield return (x, 6.0 + 0.6 * s, -0.25);
        foreach (double x in new[] { -0.7175, 0.7175 })
            for (int i = 0; i < 18; i++)
                yield return (x, 1.5 + i, 0.0);
    }

    [Fact]
    public async Task EngineStartUpWithoutLicenceIsRefused()
    {
        // IsInstalled must be true, so the expected ECognitionException comes from the missing
        // licence and not from a missing installation.
        Assert.True(ECognition.IsInstalled());
        await Assert.ThrowsAsync<ECognitionException>(ECognition.InitializeAsync);
        // The refused wrapper's finalizer closes the engine's project: let it run now, not during
        // a later test.
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }

    [Fact]
    public async Task RailClassificationGivesEveryPointAClassAndFindsTheSleepers()
    {
        var (db, cloud) = EngineBehindLicence.Cloud(_dir, TrackBed());
        using ECognitionApiWrapper wrapper = EngineBehindLicence.Wrapper();
        var log = new List<string>();
        using var job = new RailClassificationJob(wrapper, db, cloud, new[] { StraightTrack() });

        var result = (RailClassificationResult)await job.RunAsync(new Progress<int>(), log.Add, CancellationToken.None);

        Assert.Equal(TrackBed().Count(), result!.OriginalCloudPointCount);
        // The class counts add up to the original count, so no point is left out or counted twice.
        Assert.Equal(result.OriginalCloudPointCount, result.ClassificationResults.Values.Sum(c => c.PointCount));
        Assert.Equal(new[] { ECognitionClass.Ballast, ECognitionClass.Rails, ECognitionClass.Sleeper },
            result.ClassificationResults.Keys.OrderBy(k => k));
        // One track was passed, so there is one sleeper group. The ten sleepers from TrackBed lie
        // 0.6 apart, which the median distance must show.
        RailClassificationSleeperGroup group = Assert.Single(result.SleeperGroups);
        Assert.Equal(10, group.SleeperItems.Count);
        Assert.Equal(0.6, group.SleeperDistanceQuartiles.Median, 3);
        Assert.Contains(log, l => l.StartsWith("Rail classification completed"));
        db.Dispose();
    }

    [Fact]
    public void SleeperBlobsCloserThanASleeperIsWideMakeOneSleeper()
    {
        BSplineTrack track = StraightTrack();
        // The projections at 5.0, 5.1 and 5.2 lie 0.1 apart and form one sleeper of 3. The one at
        // 5.8 is 0.6 from both neighbours and stands alone. Those at 6.4 and 6.5 form a sleeper of
        // 2.
        var projections = new[] { 5.0, 5.1, 5.2, 5.8, 6.4, 6.5 }.Select(y =>
        {
            Assert.True(track.TryProject(true, new Point3D(0, y, 0), true, out ITrackProjectionResult p));
            return p;
        }).ToList();

        var group = RailClassificationSleeperGroup.Create(2, track, projections);

        Assert.Equal(new[] { 3, 1, 2 }, group.SleeperItems.Select(s => s.SleeperProjections.Length));
        // The centre projection of the first sleeper is expected at its middle point, y = 5.1.
        Assert.Equal(5.1, group.SleeperItems[0].CenterProjection.OriginalPoint.Y, 6);
        // The first argument to Create comes back as TrackIndex.
        Assert.Equal(2, group.TrackIndex);
        // With no projections the group has no data.
        Assert.False(RailClassificationSleeperGroup.Create(0, track, Array.Empty<ITrackProjectionResult>()).HasData);
    }
}
