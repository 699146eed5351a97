/*
 * Builds B-spline tracks from point lists and checks station evaluation, projection and
 * extrapolation. It also covers binary round trips of tracks with horizontal, vertical,
 * gauge-extension and speed metadata, and rejection of an unknown metadata type. Further tests
 * cover a chainage line laid in reverse, chainage correction with a cache that cannot be written,
 * speed lookup, averaging of two parallel tracks, chord versines on a circle and station text
 * formats. StraightTrack is the shared fixture, also used by GeometryTests and ScannerTests.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Track.Metadata;
using Brimeto.Rw.Core.Track.Metadata.ChainageData;
using Brimeto.Rw.Core.Track.Metadata.Generic;
using Brimeto.Rw.Core.Track.Metadata.Generic.TrackSpeed;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Xunit;

namespace Brimeto.Rw.Core.Tests
{
    public class TrackTests
    {
        /// <summary>
        /// A straight, level track running north along the Y axis from (0, 0, 0) to (0, 200, 0),
        /// chainage 1000 to 1200.
        /// </summary>
        internal static BSplineTrack StraightTrack(TrackMetadata metadata = null, double easting = 0)
        {
            // Forty-one points 5 m apart run from Y = 0 to Y = 200 at the given easting, with
            // gauge 1.435.
            var data = Enumerable.Range(0, 41)
                .Select(i => new TrackDataPoint(easting, 5.0 * i, 0, 0, 1.435, Side.Left, Side.Left))
                .ToList();
            var local = new LocalBSplineTrack(data, BSplineTrackSource.Brimeto, 1.435, 1.5, 0, double.NaN);
            // The chainage line over the same points maps Y = 0 to 1000 and Y = 200 to 1200.
            var chainage = new ChainageLine(data.Select(d => new Point3D(d.Easting, d.Northing, d.Elevation)), 1000, 1200);
            return metadata == null ? new BSplineTrack(local, chainage) : new BSplineTrack(local, chainage, metadata);
        }

        [Fact]
        public void Track_is_evaluated_at_a_global_station_and_a_point_projects_to_station_and_offset()
        {
            var track = StraightTrack();

            // Station 1050 is 50 m past chainage 1000 at Y = 0, so the centre is (0, 50) and
            // bearing 0 points north.
            var info = track.EvaluateAtGlobalStation(new Station(1050));
            Assert.Equal(50, info.TrackCenter.Y, 3);
            Assert.Equal(0, info.TrackCenter.X, 3);
            Assert.Equal(0, info.BearingAngle, 6);

            // (1, 120, 0.3) projects to Y = 120, which is station 1120, one metre to the side. Abs
            // leaves open which side counts as positive.
            var projection = track.Project(false, new Point3D(1.0, 120.0, 0.3), true);
            Assert.Equal(1120, projection.GlobalStation.Value, 3);
            var offset = projection.MeasureOffsetToCenter(true, true);
            Assert.Equal(1.0, System.Math.Abs(offset.Lateral), 3);
        }

        [Fact]
        public void A_point_beyond_the_track_end_is_not_projected()
        {
            var track = StraightTrack();

            // Y = 205 is 5 m past the end, so plain projection fails while extrapolation with a 10
            // m allowance gives 1205. Y = 230 is 30 m past the end, beyond that allowance.
            Assert.False(track.TryProject(false, new Point3D(0, 205, 0), true, out _));
            Assert.True(track.TryProjectAndExtrapolate(false, new Point3D(0, 205, 0), true, 10, out var extrapolated));
            Assert.Equal(1205, extrapolated.GlobalStation.Value, 2);
            Assert.False(track.TryProjectAndExtrapolate(false, new Point3D(0, 230, 0), true, 10, out _));
        }

        [Fact]
        public void Track_with_metadata_survives_a_binary_round_trip()
        {
            var metadata = new TrackMetadata(
                new ChainageMetadataItemBase[0],
                new IntervalMetadataItemBase[]
                {
                    new HorizontalTrackElement(0, 80, HorizontalTrackElementType.Straight, 0, 0),
                    new HorizontalTrackElement(80, 200, HorizontalTrackElementType.Right, 0, 500),
                    new VerticalTrackElement(0, 10, 0, 200, 12, 0, VerticalCurveType.Parabola),
                },
                new GenericMetadata[] { new TrackSpeedMetadata(new[] { new TrackSpeedMetadataItem(0, 80), new TrackSpeedMetadataItem(100, 120) }, false) });
            var track = StraightTrack(metadata);

            var stream = new MemoryStream();
            BSplineTrack.ToStream(track, stream);
            stream.Position = 0;
            var copy = BSplineTrack.FromStream(stream);

            // Horizontal and vertical elements are compared element by element after reading back,
            // and the speed block must equal the one written.
            Assert.Equal(track.Metadata.HorizontalElements, copy.Metadata.HorizontalElements);
            Assert.Equal(track.Metadata.VerticalElements, copy.Metadata.VerticalElements);
            Assert.True(copy.Metadata.TryGetGenericMetadata(out TrackSpeedMetadata speed));
            Assert.True(speed.Equals(metadata.GenericItems.Single()));
            // a clothoid from straight to R = 500: half way the curvature is 1/1000
            Assert.True(copy.Metadata.TryInterpolateHorizontalRadius(140, out var radius));
            Assert.Equal(1000, radius, 6);
            // The read-back geometry must also evaluate to the same centre at station 1100.
            Assert.Equal(copy.EvaluateAtGlobalStation(new Station(1100)).TrackCenter, track.EvaluateAtGlobalStation(new Station(1100)).TrackCenter);
        }

        [Fact]
        public void Gauge_extension_of_a_track_read_back_uses_its_precise_stations()
        {
            // design stations run ahead of the length in the middle: Y + 20 sin(pi Y / 200), 0 to 200
            var data = Enumerable.Range(0, 41)
                .Select(i => (TrackDataPoint)new TrackDesignDataPoint(0, 5.0 * i, 0, 0, 1.435, Side.Left, Side.Left,
                    5.0 * i + 20 * System.Math.Sin(System.Math.PI * i / 40), 0))
                .ToList();
            // At length 140 the design station is 140 + 20 sin(0.7π) ≈ 156.2, and at 175 it is 175
            // + 20 sin(0.875π) ≈ 182.7. The extension element covers 130 to 170.
            var local = new LocalBSplineTrack(data, BSplineTrackSource.Brimeto, 1.435, 1.5, 0, double.NaN);
            var chainage = new ChainageLine(data.Select(d => new Point3D(d.Easting, d.Northing, d.Elevation)), 1000, 1200);
            var metadata = new TrackMetadata(new ChainageMetadataItemBase[0],
                new IntervalMetadataItemBase[] { new GaugeExtensionElement(130, 170, 0.02, 0.02, 0.02, 0.02) }, new GenericMetadata[0]);
            var track = new BSplineTrack(local, chainage, metadata);

            var stream = new MemoryStream();
            BSplineTrack.ToStream(track, stream);
            stream.Position = 0;
            var copy = BSplineTrack.FromStream(stream);

            // Both the original and the read-back track must give the 0.02 left extension at 140,
            // and none at 175.
            Assert.Equal(0.02, track.LocalTrack.EvaluateAtLocalStation(140).GaugeExtension.Left, 6);
            Assert.Equal(0.02, copy.LocalTrack.EvaluateAtLocalStation(140).GaugeExtension.Left, 6);
            Assert.Equal(0, copy.LocalTrack.EvaluateAtLocalStation(175).GaugeExtension.Left, 6);
        }

        [Fact]
        public void Unknown_generic_metadata_type_is_rejected_when_read()
        {
            var metadata = new TrackMetadata(new ChainageMetadataItemBase[0], new IntervalMetadataItemBase[0],
                new GenericMetadata[] { new TrackSpeedMetadata(new[] { new TrackSpeedMetadataItem(0, 80) }, false) });
            var bytes = BSplineTrack.ToBytes(StraightTrack(metadata));
            // the type field follows the size field of the only generic block at the end
            var block = metadata.GenericItems.Single().ToBytes();
            // Writing 99 there must match no known type, so reading has to fail. ThrowsAny accepts
            // whichever exception results.
            var typeOffset = bytes.Length - block.Length + 4;
            bytes[typeOffset] = 99;

            Assert.ThrowsAny<System.Exception>(() => BSplineTrack.FromBytes(bytes, 0, out _));
        }

        [Fact]
        public void Track_against_its_chainage_line_is_built_without_metadata()
        {
            var data = Enumerable.Range(0, 41)
                .Select(i => new TrackDataPoint(0, 5.0 * i, 0, 0, 1.435, Side.Left, Side.Left))
                .ToList();
            var local = new LocalBSplineTrack(data, BSplineTrackSource.Brimeto, 1.435, 1.5, 0, double.NaN);
            // Reversing the points runs chainage from Y = 200 at 1000 to Y = 0 at 1200, so station
            // 1050 lands at Y = 150. The constructor must also accept null metadata.
            var chainage = new ChainageLine(data.AsEnumerable().Reverse().Select(d => new Point3D(d.Easting, d.Northing, d.Elevation)), 1000, 1200);

            var track = new BSplineTrack(local, chainage, null);

            Assert.Equal(150, track.EvaluateAtGlobalStation(new Station(1050)).TrackCenter.Y, 3);
        }

        [Fact]
        public void Chainage_correction_works_when_its_cache_cannot_be_written()
        {
            // The directory named by a fresh GUID is never created, so the cache path cannot be
            // written. The correction must still answer and leave no file behind.
            var cacheFile = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString("N"), "chainage.cache");

            var correction = new ChainageCorrection(StraightTrack(), cacheFile);

            // On the straight track, 1050 plus 50 gives 1100.
            Assert.Equal(1100, correction.GetLeftChainage(1050, 50, false), 3);
            Assert.False(File.Exists(cacheFile));
        }

        [Fact]
        public void Track_speed_of_the_last_entry_applies_to_the_track_end()
        {
            var metadata = new TrackMetadata(new ChainageMetadataItemBase[0], new IntervalMetadataItemBase[0],
                new GenericMetadata[] { new TrackSpeedMetadata(new[] { new TrackSpeedMetadataItem(0, 80), new TrackSpeedMetadataItem(100, 120) }, false) });
            var track = StraightTrack(metadata);
            Assert.True(track.Metadata.TryGetGenericMetadata(out TrackSpeedMetadata speeds));

            // The entries give 80 from station 0 and 120 from station 100. Local station 150 lies
            // past the last entry, which runs on to the track end.
            Assert.True(speeds.TryGetSpeed(track.EvaluateAtLocalStation(50), out var speed));
            Assert.Equal(80, speed);
            Assert.True(speeds.TryGetSpeed(track.EvaluateAtLocalStation(150), out speed));
            Assert.Equal(120, speed);
        }

        [Fact]
        public void Two_parallel_tracks_average_to_the_middle()
        {
            // Copies at easting −0.1 and +0.1 should average to X = 0 at station 1100, to three
            // decimals.
            var tracks = new List<BSplineTrack> { StraightTrack(null, -0.1), StraightTrack(null, 0.1) };
            var settings = new Brimeto.Rw.Core.Track.Averaging.BSplineTrackAveragingSettings();

            var outcome = Brimeto.Rw.Core.Track.Averaging.BSplineTrackAveraging.TryCreate(tracks, settings, out var averaging,
                new System.Progress<int>(), System.Threading.CancellationToken.None);

            Assert.Equal(Brimeto.Rw.Core.Track.Averaging.BSplineTrackAveragingResult.Success, outcome);
            Assert.Equal(0, averaging.AverageTrack.EvaluateAtGlobalStation(new Station(1100)).TrackCenter.X, 3);
            // A single track is refused with InvalidTracks, even with a null progress and a
            // default token passed.
            Assert.Equal(Brimeto.Rw.Core.Track.Averaging.BSplineTrackAveragingResult.InvalidTracks,
                Brimeto.Rw.Core.Track.Averaging.BSplineTrackAveraging.TryCreate(tracks.Take(1).ToList(), settings, out _, null, default));
        }

        [Fact]
        public void Chord_versine_on_a_circle_matches_the_radius()
        {
            // radius 500 m, left turn; a 20 m chord has a versine of 20^2 / (8 * 500) = 0.1 m
            var data = Enumerable.Range(0, 61)
                .Select(i => i * 2.0 / 500)
                .Select(a => new TrackDataPoint(500 * System.Math.Cos(a) - 500, 500 * System.Math.Sin(a), 0, 0, 1.435, Side.Left, Side.Left))
                .ToList();
            // The points are 2 m of arc apart on a circle of radius 500 centred at (−500, 0), over
            // angles 0 to 0.24 rad. That makes 120 m in all, matching chainage 0 to 120, so
            // station 60 is the middle.
            var local = new LocalBSplineTrack(data, BSplineTrackSource.Brimeto, 1.435, 1.5, 0, double.NaN);
            var track = new BSplineTrack(local, new ChainageLine(data.Select(d => new Point3D(d.Easting, d.Northing, 0)), 0, 120));
            var calculator = new TrackChordCalculator(track, 20, false);

            var center = track.EvaluateAtGlobalStation(new Station(60)).TrackCenter;
            Assert.True(calculator.TryGetVersines(center, TrackChordPosition.TrackCenter, out var versines));
            Assert.Equal(0.1, System.Math.Abs(versines.Horizontal), 3);
            // The track is flat, so the vertical versine is 0.
            Assert.Equal(0, versines.Vertical, 6);

            // The callers' names (012's radii, 010's export entries) are the track-centre chord.
            var named = new[] { TrackChordPosition.Horizontal, TrackChordPosition.Vertical, TrackChordPosition.Backward, TrackChordPosition.Top };
            // The four named positions are other names for TrackCenter: each gives the same
            // horizontal versine, and all print as "TrackCenter".
            Assert.True(calculator.TryGetVersines(center, named, out var namedVersines));
            Assert.All(namedVersines, v => Assert.Equal(versines.Horizontal, v.Horizontal));
            Assert.Equal(new[] { "TrackCenter" }, named.Select(p => p.ToString()).Distinct());
        }

        [Theory]
        [InlineData(GlobalStationFormat.Default, "12345.600")]
        [InlineData(GlobalStationFormat.Germany, "12.3 + 45.600")]
        public void Station_is_formatted_and_parsed_back(GlobalStationFormat format, string text)
        {
            var style = new UnitDisplayStyle(Unit.Meter, 3);

            // With three decimals, 12345.6 prints as 12345.600 by default. The Germany format
            // splits it into 12 km, 3 hundred metres and 45.600 m, giving 12.3 + 45.600.
            var formatted = new Station(12345.6).Format(format, style, CultureInfo.InvariantCulture);

            Assert.Equal(text, formatted);
            // Parsing the formatted text must give back 12345.6 to six decimals, and text without
            // a number must fail.
            Assert.True(Station.TryParse(formatted, format, Unit.Meter, out var parsed));
            Assert.Equal(12345.6, parsed.Value, 6);
            Assert.False(Station.TryParse("abc", format, Unit.Meter, out _));
        }
    }
}
