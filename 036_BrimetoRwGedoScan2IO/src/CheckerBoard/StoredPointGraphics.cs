/*
 * Describes one stored point graphic in a single JSON shape, either a full checkerboard or a
 * simpler tunnel marker, so both kinds can share one dictionary in the stored file. The
 * eight-argument constructor, marked JsonConstructor, is the one Newtonsoft.Json calls when
 * loading. The two-argument constructor fills the checkerboard-only fields with empty or undefined
 * values. IsCheckerBoard tells the two kinds apart. DesignTrackName always starts empty and is
 * only set through its property afterwards.
 */
using Newtonsoft.Json;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.GedoScan2.IO.CheckerBoard;

/// <summary>
/// This class is used to store all data regarding PointsGraphics
/// and is used when a GS2 database already contains the data. It acts like 
/// a DTO during the loading of an existing project.
/// </summary>
public class StoredPointGraphics
{
    /// <summary>
    /// Initializes a new instance of the <see cref="StoredPointGraphics"/> class for checkerboard data.
    /// </summary>
    /// <param name="center">The center of the board</param>
    /// <param name="edges">The outer four points of the board</param>
    /// <param name="innerLinePoints">The points of the black cross</param>
    /// <param name="targetFront">Point for the target on the front</param>
    /// <param name="targetBack">Point for the target on the back</param>
    /// <param name="confidence">Confidence about a detected checkerboard, 1 is certain, 0 is unlikely</param>
    /// <param name="confidenceText">Indicates which parts of the checkerboard could not be detected with Confidence.</param>
    /// <param name="confidenceLocation">Where the <paramref name="confidenceText"/> should be placed if <paramref name="confidence"/> is not 1.</param>
    [JsonConstructor]
    public StoredPointGraphics(Point3D center,
        Point3D[] edges,
        Point3D[] innerLinePoints,
        Point3D targetFront,
        Point3D targetBack,
        float confidence,
        string confidenceText,
        Point3D confidenceLocation)
    {
        // On deserialization, Newtonsoft.Json passes the matching JSON values into these
        // parameters. It then applies IsCheckerBoard and DesignTrackName from the JSON, so the
        // values set below are overwritten by the stored ones.
        this.Center = center;
        this.Edges = edges;
        this.InnerLinePoints = innerLinePoints;
        this.TargetFront = targetFront;
        this.TargetBack = targetBack;
        this.Confidence = confidence;
        this.ConfidenceText = confidenceText;
        this.ConfidenceLocation = confidenceLocation;

        // A checkerboard is marked here, but a stored tunnel marker still loads as false because
        // the JSON value is applied after this constructor runs.
        this.IsCheckerBoard = true;
        // Starts as an empty string rather than null, so the property always serializes as a
        // string.
        this.DesignTrackName = "";
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="StoredPointGraphics"/> class for a tunnel point.
    /// </summary>
    /// <param name="center">The center of the board</param>
    /// <param name="edges">The outer four points of the board</param>
    public StoredPointGraphics(Point3D center,
        Point3D[] edges)
    {
        this.Center = center;
        this.Edges = edges;

        // An empty array rather than null, so it serializes as [] and can be enumerated without a
        // null check.
        this.InnerLinePoints = [];
        // Point3D.Undefined marks the checkerboard-only points that a tunnel marker does not have.
        this.TargetFront = Point3D.Undefined;
        this.TargetBack = Point3D.Undefined;
        // A tunnel marker counts as fully certain (1), so no confidence text or location applies
        // to it.
        this.Confidence = 1;
        this.ConfidenceText = "";
        this.ConfidenceLocation = Point3D.Undefined;

        // False marks this instance as a tunnel marker; only this constructor produces that state
        // directly.
        this.IsCheckerBoard = false;
        this.DesignTrackName = "";
    }

    /// <summary>
    /// Locates whether or not this stored point graphics
    /// is a checkerboard or a simpler tunnel locator.
    /// </summary>
    /// <value>Whether or not this is a checkerboard.</value>
    public bool IsCheckerBoard { get; set; }

    /// <summary>
    /// Locates the <see cref="Center"/> point.
    /// </summary>
    /// <value>The location of the axis center.</value>
    public Point3D Center { get; set; }

    /// <summary>
    /// Locates the <see cref="Edges"/> points.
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

    /// <summary>
    /// The title of the design track.
    /// </summary>
    public string DesignTrackName { get; set; }
}
