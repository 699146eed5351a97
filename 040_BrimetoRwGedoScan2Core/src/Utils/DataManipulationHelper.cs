/*
 * Scales and rotates scan section points and plain 2D points. Rotation applies only when the
 * coordinate system is World; any other value uses the identity matrix, so the points come back
 * unchanged. Every method builds a new point or collection and leaves its input alone.
 */
using System.Runtime.CompilerServices;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.GedoScan2.Core.Utils;

public class DataManipulationHelper
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ScanSectionPoint Scale(ScanSectionPoint point, float scale)
    {
        return new ScanSectionPoint(
            lateral: point.Lateral * scale,
            height: point.Height * scale,
            deltaChainage: point.DeltaChainage * scale,
            reflection: point.Reflection16);
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Point2D Scale(Point2D point, double scale)
    {
        return new Point2D(
            x: point.X * scale,
            y: point.Y * scale);
    }

    public static Point2D RotateData(Point2D point, OxyPlotCoordinateSystem oxyPlotCoordinateSystem, double rotation)
    {
        Matrix2D r = oxyPlotCoordinateSystem == OxyPlotCoordinateSystem.World 
            ? Matrix2D.Rotate(theta: rotation)
            : Matrix2D.Identity;

        return r * point;
    }

    public static ScanSectionPoint[] RotateData(ScanSectionPoint[] points, OxyPlotCoordinateSystem oxyPlotCoordinateSystem, double rotation)
    {
        List<ScanSectionPoint> rotated = new List<ScanSectionPoint>();
        Matrix2D r = oxyPlotCoordinateSystem == OxyPlotCoordinateSystem.World 
            ? Matrix2D.Rotate(theta: rotation)
            : Matrix2D.Identity;
            
        foreach (ScanSectionPoint p in points)
        {
            // Only lateral and height form the rotated 2D point. DeltaChainage and Reflection16
            // are carried over unchanged, and the double results are narrowed back to float.
            Point2D rotatedPoint = r * new Point2D(p.Lateral, p.Height);
            float lateral = (float)rotatedPoint.X;
            float height = (float)rotatedPoint.Y;
            float deltaChainage = p.DeltaChainage;
            rotated.Add(new ScanSectionPoint(
                lateral: lateral,
                height: height,
                deltaChainage: deltaChainage,
                reflection: p.Reflection16
            ));
        }
        
        return rotated.ToArray();
    }
    
    public static List<Point2D> RotateData(List<Point2D> points, OxyPlotCoordinateSystem oxyPlotCoordinateSystem, double rotation)
    {
        List<Point2D> rotated = new List<Point2D>();
        Matrix2D rot = oxyPlotCoordinateSystem == OxyPlotCoordinateSystem.World 
            ? Matrix2D.Rotate(theta: rotation)
            : Matrix2D.Identity;
        
        // Uses the same rotation as the array overload, applied to X and Y.
        rotated.AddRange(points
            .Select(scanSectionPoint => rot * new Point2D(scanSectionPoint.X, scanSectionPoint.Y))
            .Select(rotated => new Point2D(rotated.X, rotated.Y)));
        
        return rotated;
    }

    public static List<Point2D> ScalePoints(List<Point2D> points, double scale)
    { 
        List<Point2D> scalePoints = new List<Point2D>();
        // Divides rather than multiplies, so it undoes Scale(Point2D, s) for the same s: (4, 6)
        // with scale 2 becomes (2, 3). A scale of 0 yields infinite or NaN coordinates.
        scalePoints.AddRange(
            points.Select(scanSectionPoint => 
                new Point2D(
                    scanSectionPoint.X / scale, 
                    scanSectionPoint.Y / scale)));
        
        return scalePoints;
    }
}
