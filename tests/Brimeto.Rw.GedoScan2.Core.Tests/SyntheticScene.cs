using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Sde;
using Microsoft.Extensions.Logging.Abstractions;

namespace Brimeto.Rw.GedoScan2.Core.Tests
{
    /// <summary>
    /// A straight level track along the Y axis and an SDE database (the engine stand-in) that the
    /// detections read their point clouds from. SdeContext holds one open database per process, so
    /// the tests that use it share one collection.
    /// </summary>
    internal sealed class SyntheticScene : IDisposable
    {
        private static readonly Lazy<bool> Initialized = new(() =>
        {
            SdeContext.Initialize(NullLoggerFactory.Instance);
            return true;
        });

        private readonly string _dir = Directory.CreateTempSubdirectory("gs2core").FullName;
        private readonly SdeContext _context;

        public SyntheticScene()
        {
            _ = Initialized.Value;
            _context = SdeContext.OpenOrCreate(Path.Combine(_dir, "sde.sdb"));
            var data = Enumerable.Range(0, 41)
                .Select(i => new TrackDataPoint(0, 5.0 * i, 0, 0, 1.435, Side.Left, Side.Left))
                .ToList();
            var local = new LocalBSplineTrack(data, BSplineTrackSource.Brimeto, 1.435, 1.5, 0, double.NaN);
            Track = new BSplineTrack(local, new ChainageLine(data.Select(d => d.GetPoint()), 1000, 1200));
        }

        public BSplineTrack Track { get; }

        public ScanId Scan(IEnumerable<(Point3D Point, float Reflection)> points)
        {
            using var stream = new ScanStream2(_context.Database);
            foreach (var (p, r) in points)
            {
                stream.AddPoint(p.X, p.Y, p.Z, r);
            }
            return stream.Close();
        }

        public ScanId Scan(IEnumerable<Point3D> points) => Scan(points.Select(p => (p, 0.5f)));

        public void Dispose()
        {
            _context.Dispose();
            Directory.Delete(_dir, true);
        }
    }
}
