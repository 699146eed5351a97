/*
 * Tests the Sde database layer against real database files in a temporary folder for each test
 * instance. Scans are written with ScanStream2 and read back through Cloud, SdeCloudIterator and
 * FilterByBoxIterator. Other tests cover early stopping, the lifetimes of scans and sampling
 * clouds, the cloud cache estimate and a corrupt file. SdeContext is initialised once per process
 * through the Lazy field. Dispose disposes any context still in SdeContext.Instance before it
 * deletes the folder.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Sde;
using Brimeto.Sde.Exceptions;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Brimeto.Sde.Tests;

// SdeContext holds one engine start-up and one open database per process, so these tests run
// one after another in one class.
public sealed class SdeDatabaseTests : IDisposable
{
    /// <summary>
    /// Lazy runs Initialize at most once, however many test instances read it.
    /// </summary>
    private static readonly Lazy<bool> Initialized = new(() =>
    {
        SdeContext.Initialize(NullLoggerFactory.Instance);
        return true;
    });

    private readonly string _dir = Directory.CreateTempSubdirectory("sde-tests").FullName;

    public SdeDatabaseTests()
    {
        // Reading Value triggers the one-time initialisation before any test body runs.
        _ = Initialized.Value;
    }

    public void Dispose()
    {
        SdeContext.Instance?.Dispose();
        Directory.Delete(_dir, true);
    }

    private static readonly (double X, double Y, double Z)[] Points =
        [(0, 0, 0), (1, 1, 1), (2, 2, 2), (5, 5, 5), (1.5, 0.5, 0.5)];

    private static ScanId WriteScan(Database db, int bufferSize = 2)
    {
        using var stream = new ScanStream2(db, bufferSize);
        foreach (var p in Points)
        {
            // Each point gets intensity 0.5 and colour (10, 20, 30); the read-back test expects
            // luminance 128 for that intensity.
            stream.AddPoint(p.X, p.Y, p.Z, 0.5f, 10, 20, 30);
        }
        return stream.Close();
    }

    /// <summary>A scan of the given number of engine chunks of 4096 points along x.</summary>
    private static ScanId WriteScanOfChunks(Database db, int chunks)
    {
        using var stream = new ScanStream2(db);
        // x runs from 0 to chunks × 4096 − 1, so the points are distinct. With 20 chunks the
        // largest x is 81919, inside the early-stop test's box, which reaches x = 99999.
        for (int i = 0; i < chunks * 4096; ++i)
        {
            stream.AddPoint(i, 0.5, 0.5, 0.5f);
        }
        return stream.Close();
    }

    [Fact]
    public void WrittenScanIsReadBackWholeAndKeptInTheDatabaseFile()
    {
        string file = Path.Combine(_dir, "sde.sdb");
        using (var context = SdeContext.OpenOrCreate(file))
        {
            ScanId scan = WriteScan(context.Database);
            Assert.Equal(Points.Length, scan.PointCount);
            // Save is called before the context is disposed; the second context then finds the
            // scan in the file.
            context.Database.Save();
        }

        using (var context = SdeContext.OpenOrCreate(file))
        {
            ScanId scan = Assert.Single(context.Database.GetScanIdList());
            using var cloud = new Cloud(scan);
            CustomFilterPoint[] read = new SdeCloudIterator(cloud).ToArray();

            // Both sides are sorted by X, so the test does not depend on the order in which the
            // iterator returns points.
            Assert.Equal(Points.OrderBy(p => p.X), read.Select(p => (p.X, p.Y, p.Z)).OrderBy(p => p.X));
            Assert.All(read, p => Assert.Equal((10, 20, 30, 128), (p.R, p.G, p.B, p.Luminance)));
        }
    }

    [Fact]
    public void BoxFilterReturnsOnlyThePointsInsideTheBox()
    {
        using var context = SdeContext.OpenOrCreate(Path.Combine(_dir, "sde.sdb"));
        using var cloud = new Cloud(WriteScan(context.Database));
        // box from (0.5, 0, 0) to (2.5, 1, 1)
        using var box = new FilterByBox(new Ext.Point3D(0.5, 0, 0), new Ext.Vector3D(2, 0, 0),
                                        new Ext.Vector3D(0, 1, 0), new Ext.Vector3D(0, 0, 1));
        using var iterator = new FilterByBoxIterator<double>(box, cloud, p => p.X);

        // Of the five points, only (1, 1, 1) and (1.5, 0.5, 0.5) lie in x 0.5 to 2.5, y 0 to 1 and
        // z 0 to 1. (1, 1, 1) sits on the far corner and is still expected, so points on the far
        // faces count as inside.
        double[] xs = iterator.EnumerateChunks().SelectMany(c => c).OrderBy(x => x).ToArray();

        Assert.Equal([1.0, 1.5], xs);
    }

    [Fact]
    public void StoppingTheEnumerationEarlyDoesNotHangDispose()
    {
        using var context = SdeContext.OpenOrCreate(Path.Combine(_dir, "sde.sdb"));
        // 20 engine chunks of 4096 points, more than the queue of 16 chunks holds
        using var cloud = new Cloud(WriteScanOfChunks(context.Database, 20));
        using var box = new FilterByBox(new Ext.Point3D(-1, 0, 0), new Ext.Vector3D(100000, 0, 0),
                                        new Ext.Vector3D(0, 1, 0), new Ext.Vector3D(0, 0, 1));
        int selected = 0;
        using var inChunk18 = new ManualResetEventSlim();
        // The iterator is not in a using statement because its Dispose is called on a separate
        // task below.
        var iterator = new FilterByBoxIterator<double>(box, cloud, p =>
        {
            // The selector runs once per point, so call 17 × 4096 + 1 = 69633 is the first point
            // of chunk 18.
            if (Interlocked.Increment(ref selected) == 17 * 4096 + 1)
            {
                inChunk18.Set();
            }
            return p.X;
        });

        Assert.Equal(4096, iterator.EnumerateChunks().First().Length);
        // the queue now holds chunks 2 to 17 and the engine waits to add chunk 18
        Assert.True(inChunk18.Wait(TimeSpan.FromSeconds(30)));

        // Dispose runs on a task with a 30-second limit, so a hang fails the test instead of
        // blocking the test run.
        Assert.True(Task.Run(iterator.Dispose).Wait(TimeSpan.FromSeconds(30)));
    }

    [Fact]
    public void LeavingTheCloudEnumerationEarlyLetsTheFilteringPassEndBeforeItsEventsAreDisposed()
    {
        using var context = SdeContext.OpenOrCreate(Path.Combine(_dir, "sde.sdb"));
        // 3 engine chunks of 4096 points
        using var cloud = new Cloud(WriteScanOfChunks(context.Database, 3));
        var listener = new RecordingTraceListener();
        Trace.Listeners.Add(listener);
        try
        {
            // Each pass leaves the iterator after one point and disposes it at the end of the loop
            // body; ten passes repeat that timing.
            for (int i = 0; i < 10; ++i)
            {
                using var iterator = new SdeCloudIterator(cloud);
                Assert.True(iterator.MoveNext());
                // the engine now waits in the callback of the second chunk
                Thread.Sleep(50);
            }
            // Waits up to one second for trace output that arrives late, and ends earlier only if
            // a message arrives.
            SpinWait.SpinUntil(() => !listener.Messages.IsEmpty, TimeSpan.FromSeconds(1));
        }
        finally
        {
            // The listener is removed in finally because Trace.Listeners is process-wide and would
            // otherwise keep recording during later tests.
            Trace.Listeners.Remove(listener);
        }

        Assert.Empty(listener.Messages);
    }

    private sealed class RecordingTraceListener : TraceListener
    {
        /// <summary>
        /// Trace output can be written from any thread, so messages go into a concurrent queue.
        /// </summary>
        public ConcurrentQueue<string> Messages { get; } = new();

        public override void Write(string message) => Messages.Enqueue(message);

        public override void WriteLine(string message) => Messages.Enqueue(message);
    }

    [Fact]
    public void ClosingAnEmptyScanGivesNoScan()
    {
        using var context = SdeContext.OpenOrCreate(Path.Combine(_dir, "sde.sdb"));
        using var stream = new ScanStream2(context.Database);

        // Close with no points added returns null and leaves no scan in the database.
        Assert.Null(stream.Close());
        Assert.Empty(context.Database.GetScanIdList());
    }

    [Fact]
    public void DisposingAnOpenScanStreamRemovesItsScan()
    {
        using var context = SdeContext.OpenOrCreate(Path.Combine(_dir, "sde.sdb"));
        // The stream is disposed without Close after one point, and the scan it had started is
        // removed again.
        using (var stream = new ScanStream2(context.Database))
        {
            stream.AddPoint(1, 2, 3, 0.1f);
        }

        Assert.Empty(context.Database.GetScanIdList());
    }

    [Fact]
    public void SamplingCloudIsRegisteredUntilDisposed()
    {
        using var context = SdeContext.OpenOrCreate(Path.Combine(_dir, "sde.sdb"));
        using var cloud = new Cloud(WriteScan(context.Database));
        // A 10 m resolution is wider than the spread of the five points, which lie within 0 to 5
        // on each axis, so sampling yields a single point.
        var parameters = new SpatialSamplingParameters { ResolutionInMeter = 10 };

        using (var sampled = TemporarySamplingCloudId.Create(context.Database, cloud, parameters, new Progress<int>(), CancellationToken.None))
        {
            Assert.Equal(1, sampled.SampledCloud.PointCount);
            // The scan's own cloud is not in GetCloudIdList; only the temporary sampled cloud is,
            // and only until it is disposed.
            Assert.Single(context.Database.GetCloudIdList());
        }

        Assert.Empty(context.Database.GetCloudIdList());
    }

    [Fact]
    public void CachedPointEstimateIsCappedByTheCloudCache()
    {
        using var context = SdeContext.OpenOrCreate(Path.Combine(_dir, "sde.sdb"));
        using var cloud = new Cloud(WriteScan(context.Database));
        // CloudCacheSize is library-wide, so the old value is restored in finally even when the
        // assert fails.
        long cacheSize = Library.CloudCacheSize;
        try
        {
            Library.CloudCacheSize = 40; // room for 2 points of 20 bytes

            // 40 bytes at 20 bytes a point gives 2, below the scan's 5 points, so the cache limit
            // decides the estimate.
            Assert.Equal(2, CloudCacheTools.EstimateCloudCachePointCount(cloud));
        }
        finally
        {
            Library.CloudCacheSize = cacheSize;
        }
    }

    [Fact]
    public void OpeningACorruptDatabaseGivesTheCorruptedDatabaseError()
    {
        string file = Path.Combine(_dir, "broken.sdb");
        // Five bytes that do not form a database file.
        File.WriteAllBytes(file, [1, 2, 3, 4, 5]);

        var ex = Assert.Throws<SdeDataBaseCorruptedException>(() => SdeContext.OpenOrCreate(file));

        Assert.Equal(file, ex.DbFileName);
        // A failed open leaves no current context behind.
        Assert.Null(SdeContext.Instance);
    }
}
