using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.GedoScan2.Core.Logging;
using Brimeto.Rw.GedoScan2.Core.Preprocessing;
using Brimeto.Rw.GedoScan2.Core.Preprocessing.Internal;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.IO.Trolley.Items;
using Brimeto.Rw.Plugins.Models;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Core.Tests
{
    public class PreprocessingTests
    {
        /// <summary>
        /// The trolley clock runs 10 s behind the scanner's. It drives 1 m/s with the scanner on
        /// from 1 to 4 s and from 5 to 9 s; its four triggers match the scanner's, which puts the
        /// pause at 14 to 15 s scanner time. After the ten lines every scan starts with, a line keeps
        /// the points within range that are not too close to the last kept one, and a line taken
        /// while the scanner was off keeps none.
        /// </summary>
        [Fact]
        public void ScanLinesKeepThePointsInRangeWhileTheTrolleyScans()
        {
            var items = new List<ITrolleyItem>();
            for (long t = 0; t <= 10_000_000; t += 100_000)
            {
                if (t is 1_000_000 or 5_000_000) items.Add(new TrolleyScannerStartTrigger(t));
                if (t is 4_000_000 or 9_000_000) items.Add(new TrolleyScannerStopTrigger(t));
                items.Add(new TrolleyMeasurement(t, t / 1e6, 0, 1.435));
            }
            var trolley = new TrolleyDataProcessor(0, new TrolleyData(items), false);
            var scans = new ScansMetadata(1, new Dictionary<int, List<long>> { [0] = new() { 11_000_000, 14_000_000, 15_000_000, 19_000_000 } }, 0);
            string log = Path.Combine(Path.GetTempPath(), "gs2prep-" + Guid.NewGuid().ToString("N") + ".log");
            TrolleyData synchronized;
            using (var logger = new FileLogger(typeof(PreprocessingTests), log))
            {
                synchronized = trolley.PrepareTrolleyData(scans, logger);
            }
            File.Delete(log);
            Assert.Empty(trolley.Warnings);

            var processor = new ScanLineProcessor(0, new ScanGeometry(new ScanGeometryDevice { DeviceId = 0 }), false, 0.5, 50, 1.5, 0.01);
            processor.Initialize(trolley, synchronized);
            static RawScanLine Line(int id, long t, params (double X, double Y, double Z)[] points)
                => new(id, points.Select(p => new RawScanPoint(t, id, p.X, p.Y, p.Z, (ushort)1000)).ToList());
            for (int i = 0; i < ScanLineProcessor.ScanLinesToSkip; i++)
            {
                Assert.Empty(processor.Process(Line(i, 11_000_000 + 50_000 * i, (1, 0, 1))).ScanPoints);
            }

            var kept = processor.Process(Line(100, 12_000_000, (1, 0, 1), (60, 0, 0), (1, 0, 1.001)));
            var paused = processor.Process(Line(101, 14_500_000, (0, 1, 2)));
            var later = processor.Process(Line(102, 16_000_000, (0, 1, 2)));

            Assert.Equal(new[] { (100, 1f, 0f, 1f) }, kept.ScanPoints.Select(p => (p.ScanLine, p.X, p.Y, p.Z)));
            Assert.Empty(paused.ScanPoints);
            Assert.Equal(new[] { (102, 16_000_000L) }, later.ScanPoints.Select(p => (p.ScanLine, p.Timestamp)));
            Assert.Equal((1L, 1L, 1L), (processor.PointsOutOfRange, processor.InvalidPoints, processor.TimestampWithinInvalidRegion));
        }
    }
}
