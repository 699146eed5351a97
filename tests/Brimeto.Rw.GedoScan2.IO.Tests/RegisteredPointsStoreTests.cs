/*
 * Tests for storing registered points as JSON and for registered measurements that refer to a
 * track. A straight test track along Y gives known answers: chainage is 1000 plus the Y
 * coordinate, so a point at Y 50 projects to station 1050. Points are written with
 * RegisteredPointsListJsonIo and read back field by field, and a measurement is then re-evaluated
 * against a track with a shifted chainage.
 */
using System;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.IO.RegisteredPoints;
using Xunit;

namespace Brimeto.Rw.GedoScan2.IO.Tests
{
    public class RegisteredPointsStoreTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("gs2rp").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        // A straight level track along the Y axis, chainage 1000 at its start.
        private static BSplineTrack StraightTrack()
        {
            // 41 points 5 m apart run from Y 0 to Y 200, level and without cant, with gauge 1.435.
            var data = Enumerable.Range(0, 41).Select(i => new TrackDataPoint(0, 5.0 * i, 0, 0, 1.435, Side.Left, Side.Left)).ToList();
            var local = new LocalBSplineTrack(data, BSplineTrackSource.Brimeto, 1.435, 1.5, 0, double.NaN);
            // The chainage line spans 1000 to 1200 over the same 200 m, so chainage = 1000 + Y.
            return new BSplineTrack(local, new ChainageLine(data.Select(d => d.GetPoint()), 1000, 1200));
        }

        [Fact]
        public void RegisteredPointsAreStoredWithTheirTrackMeasurementAndReadBack()
        {
            var track = StraightTrack();
            var mast = new Point3D(2.5, 50, 1.2);
            // The mast at X 2.5, Y 50 projects onto the track at chainage 1050, 2.5 m to the side
            // of the centre line.
            Assert.True(track.TryProject(true, mast, true, out ITrackProjectionResult projection));
            var measurement = new RegisteredMeasurement("T1", MeasurementReferencePoint.Center, projection, attachAnalysis: true);
            var created = new DateTime(2024, 3, 5, 10, 0, 0);
            string file = Path.Combine(_dir, "registeredpoints.rp");

            RegisteredPointsListJsonIo.WriteRegisteredPoints(new[]
            {
                new RegisteredPointData("1", "MAST", mast, measurement, created),
                new RegisteredPointData("2", "", new Point3D(0, 10, 0), null, created)
            }, file);
            var points = RegisteredPointsListJsonIo.ReadRegisteredPoints(file);

            Assert.Equal(new[] { "1", "2" }, points.Select(p => p.PointNumber));
            Assert.Equal(("MAST", mast, created), (points[0].Code, points[0].Point, points[0].CreationTime));
            Assert.Null(points[1].Measurement);
            var read = points[0].Measurement;
            Assert.Equal(("T1", MeasurementReferencePoint.Center, true), (read.TrackName, read.ReferenceType, read.AttachAnalysis));
            Assert.Equal(1050, read.GlobalStation.Value, 3);
            Assert.Equal(1.435, read.Gauge, 6);
            Assert.Equal(2.5, Math.Abs(read.CenterlineOffsetPerpendicular.Lateral), 6);
            // The nearest rail lies half the gauge from the centre line, so the near offset is 2.5
            // - 0.7175 = 1.7825; the sign depends on the side, so only the size is compared.
            Assert.Equal(2.5 - 1.435 / 2, Math.Abs(read.NearOffsetPerpendicular.Lateral), 6);
            Assert.Equal(measurement.CenterlineOffsetVerticalUp.Height, read.CenterlineOffsetVerticalUp.Height, 9);
            Assert.Equal(measurement.TrackCenter, read.TrackCenter);
        }

        [Fact]
        public void AMissingListReadsAsEmptyAndACorruptOneAsNull()
        {
            // A list file that does not exist reads as an empty list.
            Assert.Empty(RegisteredPointsListJsonIo.ReadRegisteredPoints(Path.Combine(_dir, "none.rp")));

            string file = Path.Combine(_dir, "registeredpoints.rp");
            // A truncated JSON array cannot be parsed, and ReadRegisteredPoints returns null for
            // it instead of throwing.
            File.WriteAllText(file, "[{\"PointNumber\": \"1\", ");
            Assert.Null(RegisteredPointsListJsonIo.ReadRegisteredPoints(file));
        }

        [Fact]
        public void AMeasurementAttachedToItsAnalysisIsTakenAgainFromTheLoadedTrack()
        {
            var mast = new Point3D(2.5, 50, 1.2);
            Assert.True(StraightTrack().TryProject(true, mast, true, out ITrackProjectionResult projection));
            var attached = new RegisteredMeasurement("T1", MeasurementReferencePoint.Center, projection, attachAnalysis: true);
            // The same projection, once attached to the analysis and once marked as a reference
            // fixpoint at the start point.
            var fixpoint = new RegisteredMeasurement("T1", MeasurementReferencePoint.Start, projection, isReferenceFixpoint: true);

            // the same track, now with its chainage starting at 2000
            var data = Enumerable.Range(0, 41).Select(i => new TrackDataPoint(0, 5.0 * i, 0, 0, 1.435, Side.Left, Side.Left)).ToList();
            // The same geometry with chainage 2000 to 2200, so the mast at Y 50 now lies at 2050.
            var moved = new BSplineTrack(new LocalBSplineTrack(data, BSplineTrackSource.Brimeto, 1.435, 1.5, 0, double.NaN),
                                         new ChainageLine(data.Select(d => d.GetPoint()), 2000, 2200));
            attached.OnOriginalTrackLoaded(moved);
            fixpoint.OnOriginalTrackLoaded(moved);

            // The attached measurement is taken again from the loaded track and moves to 2050,
            // while the fixpoint keeps its stored 1050.
            Assert.Equal(2050, attached.GlobalStation.Value, 3);
            Assert.Equal(1050, fixpoint.GlobalStation.Value, 3);
        }
    }
}
