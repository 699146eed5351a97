/*
 * Immutable record of a detected checkerboard: its size and layout, its fitted center and axes,
 * and the reflection levels found during detection. The constructor derives the scanning target
 * point from the board center. GetBoardVectors turns the stored directions into edge vectors of
 * half the side length, rotating them first when the board is diagonal, and ToString gives a
 * compact summary in millimetres.
 */
using System.Globalization;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.GedoScan2.Core.CheckerboardFinder;

/// <summary>
///     Checkerboard description class
/// </summary>
public class CheckerBoard2
{
    /// <summary>
    ///     Create metadata information about a checkerboard
    /// </summary>
    /// <param name="sideLength">checkerboard side length [meter]</param>
    /// <param name="isDiagonal">whether checkerboard is diagonal or not [bool]</param>
    /// <param name="targetHeight">Optional vertical scanning target distance to checkerboard center [meter]</param>
    /// <param name="targetThickness">Optional horizontal scanning target distance in front of the plane checkerboard center[meter]</param>
    /// <param name="boardCenter">board center point</param>
    /// <param name="normal">direction vector normal to checkerboard</param>
    /// <param name="directionRight">direction vector towards the right page</param>
    /// <param name="directionUp">direction vector towards the upper page</param>
    /// <param name="numPoints">point cloud size used to estimate checkerboard properties</param>
    /// <param name="correspondence">estimated amount of high and low reflecting point pairs</param>
    /// <param name="reflectionLow">assigned intensity value for low reflecting points</param>
    /// <param name="reflectionThreshold">assigned intensity threshold</param>
    /// <param name="reflectionHigh">assigned intensity value for high reflecting points</param>
    public CheckerBoard2(
        double sideLength,
        bool isDiagonal,
        double targetHeight,
        double targetThickness,
        Point3D boardCenter,
        Vector3D normal,
        Vector3D directionRight,
        Vector3D directionUp,
        int numPoints,
        double correspondence,
        ushort reflectionLow,
        ushort reflectionThreshold,
        ushort reflectionHigh)
    {
        SideLength = sideLength;
        IsDiagonal = isDiagonal;
        TargetHeight = targetHeight;
        TargetThickness = targetThickness;
        BoardCenter = boardCenter;
        Normal = normal;
        DirectionRight = directionRight;
        DirectionUp = directionUp;
        NumPoints = numPoints;
        Correspondence = correspondence;
        ReflectionLow = reflectionLow;
        ReflectionThreshold = reflectionThreshold;
        ReflectionHigh = reflectionHigh;

        // The target lies TargetHeight below the center along global Z and TargetThickness back
        // against the normal. E.g. a center at z 2.0 with height 0.1 and thickness 0.02 gives a
        // target at z 1.9, shifted 0.02 m opposite the normal.
        Target = BoardCenter - Vector3D.ZAxis * TargetHeight - Normal.ScaleToLength(TargetThickness);
    }

    public double SideLength { get; }
    public bool IsDiagonal { get; }
    public double TargetHeight { get; }
    public double TargetThickness { get; }
    public Point3D BoardCenter { get; }
    public Point3D Target { get; }
    /// <summary>
    /// These accessors expose the target coordinates one by one, each read from the Target point
    /// computed in the constructor.
    /// </summary>
    public double TargetX => Target.X;
    public double TargetY => Target.Y;
    public double TargetZ => Target.Z;
    public Vector3D Normal { get; }

    /// <summary>
    ///     Direction vector towards the board right edge
    /// </summary>
    public Vector3D DirectionRight { get; }

    /// <summary>
    ///     Direction vector towards the board upper edge
    /// </summary>
    public Vector3D DirectionUp { get; }

    public int NumPoints { get; }
    public double Correspondence { get; }
    public ushort ReflectionLow { get; }
    public ushort ReflectionThreshold { get; }
    public ushort ReflectionHigh { get; }

    /// <summary>
    ///     Returns vectors of checkerboard
    /// </summary>
    /// <param name="ri">right direction vector with vector length = .5 x board size</param>
    /// <param name="up">up direction vector with vector length = .5 x board size</param>
    public void GetBoardVectors(out Vector3D ri, out Vector3D up)
    {
        ri = DirectionRight;
        up = DirectionUp;

        // if checkerboard is diagonal then rotate by -45°
        if (IsDiagonal)
        {
            // Both vectors turn by the same angle about the normal, so the angle between them is
            // kept.
            ri = ri.RotateAbout(Normal, -0.7853981633974483);
            up = up.RotateAbout(Normal, -0.7853981633974483);
        }

        // finally, resize direction vectors by half checkerboard side length
        var s = SideLength / 2.0;
        // E.g. a side length of 0.2 gives two vectors of length 0.1.
        ri = ri.ScaleToLength(s);
        up = up.ScaleToLength(s);
    }

    public override string ToString()
    {
        var type = IsDiagonal ? "Diag.Board" : "Perp.Board";
        // The invariant culture keeps the decimal separator fixed. Lengths print in millimetres
        // with a forced sign, e.g. a height of 0.1 prints th+100mm and zero prints th0mm.
        return string.Format(CultureInfo.InvariantCulture, "{0} (n={1}, {2:F0}%) L={3:F0}mm th{4:+0;-0;0}mm pc{5:+0;-0;0}mm at {6}", type, NumPoints, 100.0 * Correspondence, SideLength * 1000.0,
            TargetHeight * 1000d, TargetThickness * 1000d, BoardCenter);
    }
}
