/*
 * Reads a platform cross-section from a DXF drawing. It uses the first polyline as the outline,
 * with a 3D polyline chosen over a 2D one, and the first point entity as the offset. Coordinates
 * are divided by the drawing unit's conversion factor, so outline and offset share one scale.
 * Straight segments are sampled at half the resolution and arcs at a fixed 30 points. All samples
 * go into a set that merges points the raster comparer judges equal at that resolution. At least
 * 10 distinct points are required, or the read fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using netDxf;
using netDxf.Entities;
using netDxf.Header;
using Brimeto.Rw.Core.PatternMatching.Objects;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Comparer;
using Brimeto.Rw.IO.Dxf.Internal;

namespace Brimeto.Rw.IO.Dxf
{
    /// <summary>
    ///     Read DXF formatted files and extract platform profile
    /// </summary>
    public class PlatformGeometryReader
    {
        /// <summary>
        ///     Default resolution for sampling clearance profile
        /// </summary>
        public const double DefaultResolution = 0.001;

        /// <summary>
        ///     Filter for dialog boxes to select DXF files
        /// </summary>
        public const string FileFilter = "DXF File|*.dxf";

        /// <summary>
        ///     File extension
        /// </summary>
        public const string Extension = ".dxf";

        /// <summary>
        ///     the resolution when sampling the shape
        /// </summary>
        public double Resolution { get; }

        /// <summary>
        ///     Reads a 2D section from the first layer found in the Dxf file
        /// </summary>
        /// <param name="filename">the filename</param>
        /// <param name="resolution">the resolution in distance units</param>
        /// <returns>the platform profile from the file</returns>
        /// <remarks>movable reader object in case more parameters become available in the future</remarks>
        /// <exception cref="IOException">unsupported file version or no section found</exception>
        public static PlatformGeometry Read(string filename, double resolution = DefaultResolution)
        {
            PlatformGeometryReader reader = new PlatformGeometryReader(resolution);
            return reader.ReadFromFile(filename);
        }

        /// <summary>
        ///     Created a reader object for DXF files defining clearance envelopes
        /// </summary>
        /// <param name="resolution">the resolution when tracing the cross section</param>
        /// <exception cref="ArgumentOutOfRangeException">negative or zero resolution is invalid</exception>
        public PlatformGeometryReader(double resolution = DefaultResolution)
        {
            // A zero resolution would make the straight-segment step zero, so the sampling loop in
            // Rasterize would never advance. Zero and negative values are refused here.
            if (resolution <= 0)
            {
                throw new ArgumentOutOfRangeException("invalid resolution " + resolution);
            }

            Resolution = resolution;
        }

        /// <summary>
        ///     reads the DXF file and sets the section. Only the first section is read and all other sections are dropped.
        /// </summary>
        /// <param name="filename">the file to read from</param>
        /// <exception cref="IOException">Unsupported file version, no section found</exception>
        public PlatformGeometry ReadFromFile(string filename)
        {
            // The version is checked before a full load, so AutoCad2000 files and older are
            // rejected without being parsed. InvalidDataException derives from IOException, which
            // matches the documented exception.
            DxfVersion dxfVersion = DxfDocument.CheckDxfFileVersion(filename);
            if (dxfVersion <= DxfVersion.AutoCad2000)
            {
                throw new InvalidDataException(string.Format(
                    "DXF format '{0}' is not supported '",dxfVersion) + filename + "'");
            }

            DxfDocument document =
                DxfDocument.Load(filename) ?? throw new InvalidDataException("Failed to read dxf file '" + filename + "'");

            // This throws NotSupportedException for drawing units GetDistanceUnit does not map,
            // before any geometry is read.
            Unit unit = document.GetDistanceUnit();

            string name = Path.GetFileNameWithoutExtension(filename);

            // Only the first entity of each kind is used; further polylines and points are
            // ignored.
            Polyline3D? polyline = document.Entities.Polylines3D.FirstOrDefault();
            Polyline2D? polyline2D = document.Entities.Polylines2D.FirstOrDefault();
            netDxf.Entities.Point? point = document.Entities.Points.FirstOrDefault();

            // Both an outline and an offset point are required; either one missing ends the read.
            if (polyline == null && polyline2D == null)
            {
                throw new InvalidDataException("No polyline found in '" + filename + "'");
            }
            if (point == null)
            {
                throw new InvalidDataException("No points found in '" + filename + "'");
            }

            // When the drawing holds both kinds of polyline, the 3D one wins and the 2D one is
            // ignored.
            if (polyline == null)
            {
                return CreateProfile(name, polyline2D, point, unit, Resolution);
            }
            else
            {
                return CreateProfile(name, polyline, point, unit, Resolution);
            }
            
        }

        private static PlatformGeometry CreateProfile(string name, Polyline3D polyline, netDxf.Entities.Point point,
            Unit unit, double resolution)
        {
            var vertices = polyline.Vertexes.Select(s => new Vertex(s.X, s.Y, 0, unit)).ToList();
            double unitScale = unit.ConversionFactor();
            // The offset is divided by the same factor the Vertex constructor uses, so it lands on
            // the outline's scale. If the millimetre factor is 1000, an X of 1500 becomes 1.5.
            Point2D offset = new Point2D(point.Position.X / unitScale, point.Position.Y / unitScale);
            var points = Rasterize(vertices, resolution);
            return new PlatformGeometry(name, points, offset);
        }

        private static PlatformGeometry CreateProfile(string name, Polyline2D polyline, netDxf.Entities.Point point,
            Unit unit, double resolution)
        {
            // 2D vertices carry a bulge, so curved segments between vertices are sampled as arcs.
            var vertices = polyline.Vertexes.Select(s => new Vertex(s.Position.X, s.Position.Y,s.Bulge, unit)).ToList();
            double unitScale = unit.ConversionFactor();
            Point2D offset = new Point2D(point.Position.X / unitScale, point.Position.Y / unitScale);
            var points = Rasterize(vertices, resolution);
            return new PlatformGeometry(name, points, offset);
        }

        /// <summary>
        ///     rasterizes the vertices with the given resolution.
        /// </summary>
        /// <param name="vertices">the vertices to get the threshold from</param>
        /// <param name="resolution">the resolution as distance between two points</param>
        private static List<Point2D> Rasterize(IReadOnlyList<Vertex> vertices, double resolution)
        {
            // Only consecutive pairs (i, i+1) are sampled, so no segment is added from the last
            // vertex back to the first. A list with fewer than two vertices produces no points and
            // ends in the too-few-points exception.
            int count = vertices.Count;

            // The set keeps one point for each group the comparer treats as equal at this
            // resolution, so the dense half-step sampling does not pile up duplicates.
            HashSet<Point2D> set = new HashSet<Point2D>(new RasterEqualityComparer2D(resolution));

            for (int i = 0; i < count - 1; i++)
            {
                Vertex left = vertices[i];
                Vertex right = vertices[i + 1];

                if (!left.IsArc)
                {
                    Point2D p1 = left.Point;
                    Point2D p2 = right.Point;
                    var vector = new Vector2D(p1, p2);
                    double length = vector.Length();
                    var dif = vector.Normalize();
                    // The step is half the resolution, and the segment end is excluded because d
                    // must stay below length. The next segment's first sample covers that end.
                    // Example: length 0.01 at resolution 0.001 gives a step of 0.0005 and d = 0 …
                    // 0.0095, which is 20 samples.
                    var lp = resolution / 2;

                    double d = 0;
                    while (d < length)
                    {
                        Point2D p = p1 + (d * dif);
                        set.Add(p);
                        d += lp;
                    }
                }
                else
                {
                    // Arcs are always asked for 30 points here, whatever their length or the
                    // resolution.
                    foreach (Point2D p in left.ToArc(right).GetPoints(30))
                    {
                        set.Add(p);
                    }
                }
            }
            // Fewer than 10 distinct points is rejected. For example, one straight segment of
            // length 0.004 at resolution 0.001 yields only 8 samples.
            if (set.Count < 10)
            {
                throw new ArgumentException("Not enough points to create a rail geometry. " +
                    $"{vertices.Count} vertices were rasterized to {set.Count} points");
            }
            // HashSet enumeration order is not defined, so the returned points are not guaranteed
            // to be in path order.
            return set.ToList();
        }
    }
}
