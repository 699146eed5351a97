/*
 * Holds one detected checkerboard's geometry and detection confidence as plain settable
 * properties, all filled at once by the constructor. It carries the same checkerboard fields as
 * StoredPointGraphics, but without the IsCheckerBoard flag or design track name. Nothing is
 * validated or copied on the way in. The two arrays are kept by reference, so later changes the
 * caller makes to them show through this object. Null arguments are stored as null.
 */
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.GedoScan2.IO.CheckerBoard;

/// <summary>
/// This class is used to store the Checkerboard data
/// and is used when a GS2 database already contains
/// this data. It acts like a DTO during the loading of an existing project.
/// </summary>
public class StoredCheckerBoard
{
    /// <summary>
    /// Initializes a new instance of the <see cref="StoredCheckerBoard"/> class.
    /// </summary>
    /// <param name="center">The center of the board</param>
    /// <param name="edges">The outer four points of the board</param>
    /// <param name="innerLinePoints">The points of the black cross</param>
    /// <param name="targetFront">Point for the target on the front</param>
    /// <param name="targetBack">Point for the target on the back</param>
    /// <param name="confidence">Confidence about a detected checkerboard, 1 is certain, 0 is unlikely</param>
    /// <param name="confidenceText">Indicates which parts of the checkerboard could not be detected with Confidence.</param>
    /// <param name="confidenceLocation">Where the <paramref name="confidenceText"/> should be placed if <paramref name="confidence"/> is not 1.</param>
    public StoredCheckerBoard(Point3D center,
        Point3D[] edges,
        Point3D[] innerLinePoints,
        Point3D targetFront,
        Point3D targetBack,
        float confidence,
        string confidenceText,
        Point3D confidenceLocation)
    {
        // The constructor only assigns; it checks no nulls or ranges, so any combination of inputs
        // yields an object.
        this.Center = center;
        // Edges and InnerLinePoints keep the caller's array instances, so they are not copied and
        // their lengths are not checked here.
        this.Edges = edges;
        this.InnerLinePoints = innerLinePoints;
        this.TargetFront = targetFront;
        this.TargetBack = targetBack;
        // Confidence is stored as given and not clamped, so a value outside 0 to 1 is kept
        // unchanged.
        this.Confidence = confidence;
        // ConfidenceText and ConfidenceLocation are only meaningful when Confidence is below 1,
        // but they are stored whatever the confidence is.
        this.ConfidenceText = confidenceText;
        this.ConfidenceLocation = confidenceLocation;
    }

    /// <summary>
    /// Locates the <see cref="Center"/> point.
    /// </summary>
    /// <value>The location of the axis center.</value>
    public Point3D Center { get; set; }

    /// <summary>
    /// Locates the outer <see cref="Edges"/> points.
    /// </summary>
    /// <value>The location of the edges.</value>
    public Point3D[] Edges { get; set; }

    /// <summary>
    /// Locates the <see cref="InnerLinePoints"/> points.
    /// </summary>
    /// <value>The location of the inner points.</value>
    public Point3D[] InnerLinePoints { get; set; }
        
    /// <summary>
    /// Locates the <see cref="TargetFront"/> point.
    /// </summary>
    /// <value>The location of the target front point.</value>
    public Point3D TargetFront { get; set; }

    /// <summary>
    /// Locates the <see cref="TargetBack"/> point.
    /// </summary>
    /// <value>The location of the target back point.</value>
    public Point3D TargetBack { get; set; }

    /// <summary>
    /// Confidence about a detected checkerboard, 1 is certain, 0 is unlikely
    /// </summary>
    public float Confidence { get; set; }
    
    /// <summary>
    /// Indicates which parts of the checkerboard could not be detected with <see cref="Confidence"/>.
    /// </summary>
    public string ConfidenceText { get; set; }

    /// <summary>
    /// Where the <see cref="ConfidenceText"/> should be placed if <see cref="Confidence"/> is not 1.
    /// </summary>
    public Point3D ConfidenceLocation { get; set; }
}
