/*
 * Checks the mini-track text that the WinLue export builds from the track elements around a
 * section. DesignTrack gives a straight track whose interval metadata declares a straight and a
 * circular arc, and ProfileExportTests uses it for the WinLue export as well.
 */
using System;
using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Track.Metadata;
using Brimeto.Rw.Core.Track.Metadata.ChainageData;
using Brimeto.Rw.Core.Track.Metadata.Generic;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Profile.Export.WinLue;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Profile.Export.Tests
{
    public class MiniTrackFactoryTests
    {
        /// <summary>
        /// A straight level track north along Y, chainage 1000 to 1200, whose alignment says:
        /// straight 0 to 80, then a 500 m curve to 200.
        /// </summary>
        internal static BSplineTrack DesignTrack()
        {
            // 41 points 5 m apart along Y give 200 m of track; the geometry is straight whatever
            // the metadata says about curves.
            var data = Enumerable.Range(0, 41).Select(i => new TrackDataPoint(0, 5.0 * i, 0, 0, 1.435, Side.Left, Side.Left)).ToList();
            var local = new LocalBSplineTrack(data, BSplineTrackSource.Brimeto, 1.435, 1.5, 0, double.NaN);
            var chainage = new ChainageLine(data.Select(d => new Point3D(d.Easting, d.Northing, d.Elevation)), 1000, 1200);
            // Only interval metadata is given: a straight from 0 to 80 and an arc of radius 500
            // from 80 to 200, on the same axis as the section position.
            var metadata = new TrackMetadata(
                new ChainageMetadataItemBase[0],
                new IntervalMetadataItemBase[]
                {
                    new HorizontalTrackElement(0, 80, HorizontalTrackElementType.Straight, 0, 0),
                    new HorizontalTrackElement(80, 200, HorizontalTrackElementType.CircularArc, 500, 500),
                },
                new GenericMetadata[0]);
            return new BSplineTrack(local, chainage, metadata);
        }

        [Fact]
        public void MiniTrackListsTheElementsAroundTheSectionAndTheWorstRadius()
        {
            var track = DesignTrack();
            // The section lies at 100 on that axis with a thickness of 0.05 and no further tracks.
            var section = new ScanSection("a3d", track, 100, 0.05, Array.Empty<BSplineTrack>());

            // The factory reads the track's horizontal elements and writes them relative to the
            // section.
            var miniTrack = new MiniTrackFactory(section).CreateMiniTrack(track);

            // The straight starts 100 before the section; the curve gives the smallest radius.
            Assert.Equal("-100/1*80*0*0/3*120*500*0/r=500/u=0/", miniTrack);
        }
    }
}
