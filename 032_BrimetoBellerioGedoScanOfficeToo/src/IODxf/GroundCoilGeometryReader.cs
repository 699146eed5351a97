/*
 * Reads a DXF drawing and turns its first polyline into a ground coil geometry made of evenly
 * spaced raster points, plus the drawing's point entities. ReadFromFile checks the DXF version,
 * loads the document, and takes the first 3D polyline, falling back to the first 2D one. A
 * CreateProfile overload then converts the vertices and calls Rasterize. Rasterize treats the
 * vertex list as closed and gives every non-degenerate segment the same number of samples.
 * Duplicate samples are removed at the given resolution.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Bellerio.GedoScanOfficeTool.Core;
using Brimeto.Bellerio.GedoScanOfficeTool.Core.VectorMath;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.IO.Dxf;
using netDxf;
using netDxf.Entities;
using netDxf.Header;
using Point = netDxf.Entities.Point;

namespace Brimeto.Bellerio.GedoScanOfficeTool.IODxf;

public class GroundCoilGeometryReader
{
    #region Constants

    public const string FileFilter = "DXF File|*.dxf";
    public const string Extension = ".dxf";
    public const double DefaultResolution = 0.001;

    #endregion

    #region Properties

    public double Resolution { get; }

    #endregion

    #region Static methods

    /// <summary>
    /// Convenience entry that builds a reader with the given resolution and reads one file.
    /// </summary>
    public static GroundCoilGeometry Read(string filename, double resolution = DefaultResolution)
    {
        var reader = new GroundCoilGeometryReader(resolution);
        return reader.ReadFromFile(filename);
    }

    #endregion

    #region Instance methods

    public GroundCoilGeometryReader(double resolution = DefaultResolution)
    {
        // Zero or negative resolutions are rejected, because Rasterize divides by half the
        // resolution.
        if (resolution <= 0) {
            throw new ArgumentOutOfRangeException("invalid resolution " + resolution);
        }

        Resolution = resolution;
    }

    public GroundCoilGeometry ReadFromFile(string filename)
    {
        // Load the DXF file
        var fileVersion = DxfDocument.CheckDxfFileVersion(filename);
        // Drawings older than the AutoCad2000 format are rejected before loading.
        if (fileVersion < DxfVersion.AutoCad2000) {
            throw new InvalidDataException("Failed to read dxf file '" + filename + "'");
        }

        var dxf = DxfDocument.Load(filename);

        // Analyze the DXF Drawing units, 
        // and use that to convert coordinates to meters now.
        var unit = dxf.GetDistanceUnit();

        // Find first (hopefully only) polyline3D
        var filenameWithoutExtension = Path.GetFileNameWithoutExtension(filename);
        // Only the first polyline of each kind is used. A 3D polyline wins over a 2D one when both
        // exist.
        var polyline3D = dxf.Entities.Polylines3D.FirstOrDefault();
        var polyline2D = dxf.Entities.Polylines2D.FirstOrDefault();
        var pts = dxf.Entities.Points.ToArray();
        if (polyline3D == null && polyline2D == null) {
            throw new InvalidDataException("No polyline found in '" + filename + "'");
        }

        if (polyline3D == null) {
            return CreateProfile(filenameWithoutExtension, polyline2D, unit, Resolution, pts);
        }

        return CreateProfile(filenameWithoutExtension, polyline3D, unit, Resolution, pts);
    }
    
    /// <summary>
    /// Polyline vertices and point entities are both divided by the unit's conversion factor on
    /// every axis, so the outline and its points are in meters.
    /// </summary>
    static GroundCoilGeometry CreateProfile(
        string name,
        Polyline3D polyline,
        Unit unit,
        double resolution,
        Point[] pts)
    {
        // Convert polyline vertices to Brimeto Points 
        var factor = unit.ConversionFactor();
        var points = polyline.Vertexes.Select(s => new Point3D(s.X / factor, s.Y / factor, s.Z / factor)).ToList();
        Func<Point, double, Point3D> point2Point3D = (p, f) =>
            new Point3D(p.Position.X / f, p.Position.Y / f, p.Position.Z / f);
        var rasterizedPoints = Rasterize(points, resolution);
        return
            new GroundCoilGeometry(name, rasterizedPoints, pts.Select(x => point2Point3D(x, unit.ConversionFactor())));
    }

    static GroundCoilGeometry CreateProfile(
        string name,
        Polyline2D polyline,
        Unit unit,
        double resolution,
        Point[] pts)
    {
        // Convert polyline vertices to Brimeto Points 
        var elevation = polyline.Elevation;
        // A NaN elevation is replaced by 0 so that all vertices get a finite height.
        if (double.IsNaN(elevation)) {
            elevation = 0;
        }

        var factor = unit.ConversionFactor();
        var points = polyline.Vertexes.Select(s => new Point3D(s.Position.X / factor, s.Position.Y / factor, elevation / factor)).ToList();
        // Point entities take the polyline elevation as Z instead of their own Z.
        Func<Point, double, Point3D> point2Point3D = (p, f) =>
            new Point3D(p.Position.X / f, p.Position.Y / f, elevation / f);
        var rasterizedPoints = Rasterize(points, resolution);
        return
            new GroundCoilGeometry(name, rasterizedPoints, pts.Select(x => point2Point3D(x, unit.ConversionFactor())));
    }
    #endregion

    #region Static helper methods

    /// <summary>
    /// Samples the closed path through the vertices. Each segment, including the one from the last
    /// vertex back to the first, is cut into rasterCount steps of equal 2D length. Throws when
    /// fewer than 10 distinct points remain.
    /// </summary>
    internal static List<Point3D> Rasterize(
        List<Point3D> vertices,
        double resolution = DefaultResolution)
    {
        var n = vertices.Count;

        var rasterizedPoints = new HashSet<Point3D>(
            new RasterEqualityComparer3D(resolution));

        // Half the resolution is the shortest allowed spacing. It is only used to derive
        // rasterCount.
        var proximityDistance = resolution / 2.0;

        // fixed raster interval
        var minVerticesLength = double.MaxValue;
        // Lengths are measured in the XY plane, so height differences do not change the spacing.
        Func<Point3D, Point3D, double> getLength2D = (v1, v2) =>
            // ignore height differences
            Point3D.Distance2D(
                new Point3D(v1.X, v1.Y, 0),
                new Point3D(v2.X, v2.Y, 0));

        for (var i = 0; i < n; i++) {
            // Select two adjacent vertices
            var v1 = vertices[i];
            // The modulo wraps the last vertex to the first, closing the path.
            var v2 = vertices[(i + 1) % n];
            var length = getLength2D(v1, v2);
            // ignore vertices without effect; a segment shorter than the spacing would leave the
            // others a single sample each
            if (length >= proximityDistance) {
                // determine minimal distance
                minVerticesLength = Math.Min(minVerticesLength, length);
            }
        }

        // Worked example: with resolution 0.001 and a shortest segment of 0.5, rasterCount is 0.5
        // / 0.0005 = 1000. A segment of 1.0 is then sampled every 0.001, and a segment of 0.5
        // every 0.0005.
        var rasterCount = minVerticesLength < double.MaxValue ? (int) (minVerticesLength / proximityDistance) : 1;

        for (var i = 0; i < n; i++) {
            // Select two adjacent vertices
            var v1 = vertices[i];
            var v2 = vertices[(i + 1) % n];

            var length = getLength2D(v1, v2);
            // ignore vertices without effect
            if (length.Equals(0.0)) {
                // Segments with zero 2D length add no points.
                continue;
            }

            // The step is the segment's 2D length over rasterCount, but it is applied along the
            // full 3D vector. Sloped segments therefore get slightly more samples.
            proximityDistance = length / rasterCount;
            // Create a vector between these points
            var vectorStart = v1;
            var vectorEnd = v2;
            var vector = new Vector3D(vectorStart, vectorEnd);

            // Calculate the total length of that vector
            var vectorLength = vector.Length();

            // Turn the vector into a unit vector
            var unitVector = vector.Normalize();

            // Start creating points along the vector at "ProximityDistance" intervals, until
            // we have reached the end point of our vector
            var patternlength = 0.0;

            // The end point is excluded; it is added as the start of the next segment.
            while (patternlength < vectorLength) {
                // Use the unit vector to create a new point along the line. We are also using
                // the start point of our line as a base
                var newPoint = vectorStart + patternlength * unitVector;

                // Add the new point to the raster
                rasterizedPoints.Add(newPoint);

                // Update the Length along the vector we are using to generate points
                patternlength += proximityDistance;
            }
        }

        // The count is taken after duplicates were merged by the resolution-based comparer.
        if (rasterizedPoints.Count < 10) {
            throw new ArgumentException(
                "Not enough points to create a rail geometry. " +
                $"{vertices.Count} vertices were rasterized to {rasterizedPoints.Count} points");
        }

        // Return the new List which contains all the raster points we have generated
        return rasterizedPoints.ToList();
    }
    #endregion
}
