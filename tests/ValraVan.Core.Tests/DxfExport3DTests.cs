/*
 * Checks DxfExport3D's minimalistic export. The test builds a straight, level track, exports one
 * section holding a collision outline to a temporary text DXF and reads the file back as
 * group-code/value pairs. It then picks out the first LINE entity and checks its layer and its 3D
 * endpoints. It also checks that a layer with no objects is left out and that saving an export
 * with no section throws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath;
using ValraVan.Core.Dxf;
using Xunit;
using ZalvaVia;

namespace ValraVan.Core.Tests
{
    public class DxfExport3DTests
    {
        /// <summary>A straight, level track running north from (0, 0, 0) to (0, 20, 0).</summary>
        internal static BSplineTrack StraightTrack()
        {
            // Five points 5 m apart: northing 0, 5, 10, 15, 20 at easting 0 and elevation 0, with
            // a gauge of 1.435.
            var data = Enumerable.Range(0, 5)
                .Select(i => new TrackDataPoint(0, 5.0 * i, 0, 0, 1.435, Side.Left, Side.Left))
                .ToList();
            var local = new LocalBSplineTrack(data, BSplineTrackSource.Brimeto, 1.435, 1.5, 0, double.NaN);
            // Chainage 0 to 20 runs over the same points, so internal station 10 lies at northing
            // 10, which is the Y value expected for the LINE.
            return new BSplineTrack(local, new ChainageLine(data.Select(d => new Point3D(d.Easting, d.Northing, d.Elevation)), 0, 20));
        }

        /// <summary>The (group code, value) pairs of a text DXF file.</summary>
        private static List<(string Code, string Value)> ReadPairs(string file)
        {
            string[] lines = File.ReadAllLines(file);
            // Lines are paired even/odd as code and value; the integer halving drops a trailing
            // unpaired line, and Trim removes the padding that DXF group codes carry.
            return Enumerable.Range(0, lines.Length / 2).Select(i => (lines[2 * i].Trim(), lines[2 * i + 1].Trim())).ToList();
        }

        /// <summary>
        /// The minimalistic (AutoCAD-compatible) export writes a section's collision outline as 3D
        /// lines at the track: the section's x runs to the right of the track, its y upwards.
        /// </summary>
        [Fact]
        public void CollisionOutlineIsWrittenAsLinesAcrossTheTrack()
        {
            BSplineTrack track = StraightTrack();
            // "Unused" holds no objects; the test later expects no group-2 name entry for it
            // anywhere in the file.
            var layers = new SiLayerList { new SiLayer("Collision", Color.Red), new SiLayer("Unused", Color.Blue) };
            var outline = new SiGeoPolyline(new SiSegment(new SiPoint(-1, 0), new SiPoint(1, 0.5))) { Layer = "Collision" };
            var export = new DxfExport3D(true);
            export.Add(new DxfExport3DSection("km10", track, track.EvaluateAtInternalStation(10), layers, new SiGeoObjectList { outline }, "Collision"));
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dxf");

            export.Save(file);

            var pairs = ReadPairs(file);
            File.Delete(file);
            // This takes the first LINE; an index above 0 also confirms that something, such as
            // the section header, comes before it.
            int line = pairs.FindIndex(p => p.Code == "0" && p.Value == "LINE");
            Assert.True(line > 0);
            // An entity's pairs run up to the next group code 0.
            var values = pairs.Skip(line + 1).TakeWhile(p => p.Code != "0").ToList();
            Assert.Contains(("8", "Collision"), values);
            // The numbers are parsed with the invariant culture because DXF writes a period as the
            // decimal mark.
            double Value(string code) => double.Parse(values.First(p => p.Code == code).Value, System.Globalization.CultureInfo.InvariantCulture);
            // Codes 10/20/30 hold the start point and 11/21/31 the end point. The section point
            // (-1, 0) maps to (-1, 10, 0) and (1, 0.5) maps to (1, 10, 0.5): section x becomes
            // easting (right of a north-running track), the station gives northing, and section y
            // gives elevation.
            Assert.Equal(new[] { -1.0, 10.0, 0.0, 1.0, 10.0, 0.5 }, new[] { "10", "20", "30", "11", "21", "31" }.Select(c => Math.Round(Value(c), 3)));
            Assert.DoesNotContain(("2", "Unused"), pairs);
            // A fresh export with nothing added refuses to save; the file path is free again after
            // the delete above.
            Assert.Throws<InvalidDataException>(() => new DxfExport3D(true).Save(file));
        }
    }
}
