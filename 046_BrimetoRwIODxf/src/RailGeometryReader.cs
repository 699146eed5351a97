/*
 * Reads a rail-head cross-section from a DXF drawing. It takes the first 3D polyline, or the first
 * 2D polyline if there is no 3D one, and requires it to be open. Coordinates are scaled by the
 * drawing unit's conversion factor. Straight segments are sampled at half the resolution, and arcs
 * get a point count derived from their length. Points the raster comparer treats as equal are
 * merged, and at least 10 must remain.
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
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.IO.Dxf
{
    /// <summary>
    ///     Read DXF formatted files and extract track profile
    /// </summary>
    public class RailGeometryReader
    {
        /// <summary>
        ///     Filter for dialog boxes to select DXF files
        /// </summary>
        public const string FileFilter = "DXF File|*.dxf";

        /// <summary>
        ///     File extension
        /// </summary>
        public const string Extension = ".dxf";

        /// <summary>
        ///     Default resolution for sampling clearance profile
        /// </summary>
        public const double DefaultResolution = 0.001;

        /// <summary>
        ///     Reads a 2D section from the first layer found in the Dxf file
        /// </summary>
        /// <param name="filename">the filename</param>
        /// <param name="resolution">the resolution in distance units</param>
        /// <returns>the rail profile from the file</returns>
        /// <remarks>movable reader object in case more parameters become available in the future</remarks>
        /// <exception cref="IOException">unsupported file version or no section found</exception>
        public static RailGeometry Read(string filename, double resolution = DefaultResolution)
        {
            RailGeometryReader reader = new RailGeometryReader(resolution);
            return reader.ReadFromFile(filename);
        }

        /// <summary>
        ///     Created a reader object for DXF files defining clearance envelopes
        /// </summary>
        /// <param name="resolution">the resolution when tracing the cross section</param>
        /// <exception cref="ArgumentOutOfRangeException">negative or zero resolution is invalid</exception>
        public RailGeometryReader(double resolution = DefaultResolution)
        {
            // A zero or negative resolution would stop the straight-segment loop in Rasterize from
            // advancing, and would make the arc point count meaningless.
            if (resolution <= 0)
                throw new ArgumentOutOfRangeException("invalid resolution " + resolution);
            Resolution = resolution;
        }

        /// <summary>
        ///     the resolution when sampling the shape
        /// </summary>
        public double Resolution { get; }

        /// <summary>
        ///     reads the DXF file and sets the section. Only the first section is read and all other sections are dropped.
        /// </summary>
        /// <param name="filename">the file to read from</param>
        /// <exception cref="IOException">Unsupported file version, no section found</exception>
        public RailGeometry ReadFromFile(string filename)
        {
            // Files of AutoCad2000 or older are rejected by the version check before the document
            // is loaded.
            DxfVersion dxfVersion = DxfDocument.CheckDxfFileVersion(filename);
            if (dxfVersion <= DxfVersion.AutoCad2000)
            {
                throw new InvalidDataException(string.Format(
                    "DXF format '{0}' is not supported '", dxfVersion) + filename + "'");
            }

            DxfDocument document = DxfDocument.Load(filename);
            if (document == null)
            {
                throw new InvalidDataException($"Failed to read dxf file '{filename}'");
            }

            Unit unit = document.GetDistanceUnit();

            string name = Path.GetFileNameWithoutExtension(filename);

            Polyline3D? polyline3D = document.Entities.Polylines3D.FirstOrDefault();
            // The 2D polyline is looked at only when the drawing has no 3D polyline.
            if (polyline3D != null)
            {
                return CreateProfile(name, polyline3D, unit, Resolution);
            }

            Polyline2D? polyline2D = document.Entities.Polylines2D.FirstOrDefault();
            if (polyline2D != null)
            {
                return CreateProfile(name, polyline2D, unit, Resolution);
            }

            // A drawing with neither polyline type fails here. No offset point is needed, unlike
            // platform profiles.
            throw new InvalidDataException($"No polyline found in '{filename}'");
        }

        private static RailGeometry CreateProfile(string name, Polyline3D polyline, Unit unit, double resolution)
        {
            var vertices = polyline.Vertexes.Select(s => new Vertex(s.X, s.Y, 0.0, unit)).ToList();
            // The outline must be open. The closed flag is checked first, and then the end points
            // must lie more than one resolution apart: ends 0.0008 apart at resolution 0.001 are
            // rejected. An empty vertex list throws when vertices[0] is indexed.
            if (polyline.IsClosed || vertices[0].Distance(vertices[vertices.Count - 1]) <= resolution)
            {
                throw new InvalidDataException("closed polyline");
            }
            var points = Rasterize(vertices, resolution);
            return new RailGeometry(name, points);
        }

        private static RailGeometry CreateProfile(string name, Polyline2D polyline, Unit unit, double resolution)
        {
            // 2D vertices keep their bulge, so arc segments are sampled as arcs rather than
            // chords.
            var vertices = polyline.Vertexes.Select(s => new Vertex(s.Position.X, s.Position.Y, s.Bulge, unit)).ToList();
            if (polyline.IsClosed || vertices[0].Distance(vertices[vertices.Count - 1]) <= resolution)
            {
                throw new InvalidDataException("closed polyline");
            }

            var points = Rasterize(vertices, resolution);
            return new RailGeometry(name, points);
        }

        /// <summary>
        ///     rasterizes the vertices with the given resolution.
        /// </summary>
        /// <param name="vertices">the vertices to get the threshold from</param>
        /// <param name="resolution">the resolution as distance between two points</param>
        private static List<Point2D> Rasterize(IReadOnlyList<Vertex> vertices, double resolution)
        {
            int count = vertices.Count;

            // Points the comparer considers equal at this resolution are stored once, so
            // overlapping samples at shared vertices collapse.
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
                    // The half-resolution step matches the arc density used below. A segment of
                    // length 0.003 at resolution 0.001 gives d = 0, 0.0005 … 0.0025, which is 6
                    // samples.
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
                    Arc2D arc = left.ToArc(right);
                    // The point count is twice the arc length divided by the resolution, truncated
                    // to an integer, giving about half-resolution spacing. Example: length 0.05 at
                    // resolution 0.001 gives 100 points. An arc shorter than half the resolution
                    // gets 0.
                    int numPoints = (int)(2 * arc.Length / resolution);
                    foreach (Point2D p in arc.GetPoints(numPoints))
                    {
                        set.Add(p);
                    }
                }
            }

            // Fewer than 10 distinct points after merging is rejected, and the message reports
            // both vertex and point counts.
            if (set.Count < 10)
            {
                throw new ArgumentException("Not enough points to create a rail geometry. " +
                              $"{vertices.Count} vertices were rasterized to {set.Count} points");
            }
            return set.ToList();
        }
    }
}
