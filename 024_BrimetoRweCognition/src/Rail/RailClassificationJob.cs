/*
 * Runs the rail rule set on one input cloud against a set of track center lines. It turns the
 * engine output into per-class clouds, per-track sleeper groups and a trimmed ballast cloud.
 * RunAsync loads the rule set before setting its variables, and adds the cloud, project and tracks
 * before analysis. Sleeper centers come back as three parallel coordinate arrays; each is
 * projected onto the first track that accepts it, then grouped per track. Ballast is cut into
 * 5-unit oriented boxes along each track, and the pieces are merged into one cloud.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Brimeto.eCognition.Engine;
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.eCognition.Internal;
using Brimeto.Sde;
using Brimeto.Sde.Ext;
using Filter = Brimeto.Sde.Filter;

namespace Brimeto.Rw.eCognition.Rail;

public sealed class RailClassificationJob : ClassificationJobBase
{
    /// <summary>
    /// The three Find flags reach the rule set as "1" or "0" strings.
    /// </summary>
    public bool FindRails { get; set; } = true;

    public bool FindBallast { get; set; } = true;

    public bool FindSleepers { get; set; } = true;

    public Bounds2D BallastCutOut { get; set; } = new Bounds2D(-1.5, -1.0, 1.5, 0.0);

    public double BallastSearchDistanceAroundRails { get; set; } = 2.0;

    public double BallastMinZVoxelSize { get; set; } = 0.03;

    public RailClassificationJob(ECognitionApiWrapper eCogApi, Database sdeDb, Cloud inputCloud, BSplineTrack[] tracks)
        : base(eCogApi, sdeDb, inputCloud)
    {
        // A null array becomes empty. With no tracks, sleeper grouping returns nothing and ballast
        // filtering yields no boxes, so an existing Ballast entry stays unfiltered.
        Tracks = tracks ?? Array.Empty<BSplineTrack>();
    }

    protected override string ClassificationLayer => "Layer 1";

    public BSplineTrack[] Tracks { get; }

    public bool UseTerrestrialClassification { get; set; }

    /// <summary>
    /// Apply a final post-process in which an unrestricted grid is over-imposed with a voxel size equal to this argument, 
    /// and in each voxel only the middle-most point is kept. If this argument is +Infinite, no final post-process is applied,
    /// i.e. what eCognition reports back is returned as is.
    /// </summary>
    public double BallastFinalDensitySamplingSize { get; set; }

    /// <summary>
    /// Returns null only when the analysis step is cancelled. A cancellation observed when the
    /// ballast filter task starts is not caught here and propagates to the caller.
    /// </summary>
    public override async Task<ClassificationResult?> RunAsync(IProgress<int> progressCallback, Action<string> logAction, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(progressCallback);
        ArgumentNullException.ThrowIfNull(logAction);

        logAction("Rail classification with eCog v" + Version);

        progressCallback.Report(0);

        Stopwatch sw = Stopwatch.StartNew();

        // find and load the ruleset and set some variables
        string rulesetFile = Path.Combine(ECognition.GetECogLocation(), "rulesets\\BrimetoRails\\BrimetoRails.dcp");
        logAction("Loading rule set " + rulesetFile + " ...");
        ECogApi.LoadRuleSet(rulesetFile);
        // The logged values mirror the SetRuleSetVariable calls below, so the two blocks must be
        // edited together.
        logAction("        rule set var_TrajectoryIsCenterLine       = " + 1);
        logAction("        rule set var_BallastCenterUseTrajectory   = " + 1);
        logAction($"        rule set var_BallastDistance              = {BallastSearchDistanceAroundRails}");
        logAction($"        rule set var_BallastMinZVoxelSize         = {BallastMinZVoxelSize}");
        logAction($"        rule set var_BallastUseMinZ               = {0}");
        logAction($"        rule set var_BallastDownsample            = {BallastFinalDensitySamplingSize}");
        logAction($"        rule set var_FindRails                    = {FindRails}");
        logAction($"        rule set var_FindBallast                  = {FindBallast}");
        logAction($"        rule set var_FindSleepers                 = {FindSleepers}");
        logAction($"        rule set var_UseTerrestrialClassification = {UseTerrestrialClassification}");

        // The first, second and fifth values are fixed. The rest come from this job's properties,
        // with booleans sent as "1" or "0".
        ECogApi.SetRuleSetVariable("var_TrajectoryIsCenterLine", "1");
        ECogApi.SetRuleSetVariable("var_BallastCenterUseTrajectory", "1");
        ECogApi.SetRuleSetVariable("var_BallastDistance", BallastSearchDistanceAroundRails);
        ECogApi.SetRuleSetVariable("var_BallastMinZVoxelSize", BallastMinZVoxelSize);
        ECogApi.SetRuleSetVariable("var_BallastUseMinZ", 0.0);
        ECogApi.SetRuleSetVariable("var_BallastDownsample", BallastFinalDensitySamplingSize);
        ECogApi.SetRuleSetVariable("var_FindRails", FindRails ? "1" : "0");
        ECogApi.SetRuleSetVariable("var_FindBallast", FindBallast ? "1" : "0");
        ECogApi.SetRuleSetVariable("var_FindSleepers", FindSleepers ? "1" : "0");
        ECogApi.SetRuleSetVariable("var_UseTerrestrialClassification", UseTerrestrialClassification ? "1" : "0");

        // Captured before analysis, this becomes OriginalCloudPointCount, the denominator of the
        // result percentages.
        long originalCloudPointCount = InputCloud.PointCount;
        logAction($"Prepare rail classification job on {originalCloudPointCount} points...");
        // The cloud goes onto ClassificationLayer, the same layer that GetClassificationResults
        // reads back.
        ECogApi.AddPointCloud(SdeDb, new List<Cloud>(1) { InputCloud }, ClassificationLayer);

        // add result layer to the project
        ECogApi.CreateProject();

        ECogApi.AddTracks(Tracks, logAction);

        // analyze
        logAction($"Start rail classification...");
        try
        {
            // Engine progress goes straight to progressCallback; a cancellation here is logged and
            // turned into a null result.
            await ECogApi.AnalyzeAsync("Classification", "ProgressBar", progressCallback, ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            logAction("classification cancelled");
            return null;
        }
        logAction($"Rail classification finished after {sw.Elapsed:g} - prepare results...");

        Dictionary<ECognitionClass, Cloud> classificationResults = GetClassificationResults(logAction);

        // done within bg task (for runtime performance)
        RailClassificationSleeperGroup[] sleeperGroups = await Task.Run(() => CreateSleeperGroups(logAction), CancellationToken.None).ConfigureAwait(false);

        // An entry is only present when the Ballast class had points.
        if (classificationResults.TryGetValue(ECognitionClass.Ballast, out Cloud? ballast))
        {
            logAction($"Extraction of ballast cutout {BallastCutOut} (N={ballast.PointCount})");

            // This *can* be loaded all into memory for processing: 
            // after this processing step all output is going to be written into memory anyway.
            ballast = await Task.Run(() => FilterBallastCloud(ballast, Tracks, BallastCutOut), ct);

            // When filtering returns null or an empty cloud, the unfiltered ballast stays in the
            // result; otherwise the filtered cloud replaces it.
            if (ballast is { PointCount: > 0 })
            {
                classificationResults[ECognitionClass.Ballast] = ballast;
            }
        }

        logAction("Rail classification completed.");

        return new RailClassificationResult(originalCloudPointCount, classificationResults, sleeperGroups);
    }

    /// <summary>
    /// Reads the sleeper centers that the rule set leaves in three array variables after analysis.
    /// Arrays of unequal length are cut to the shortest; e.g. lengths 120, 118 and 120 give 118
    /// centers. Missing arrays, zero centers or zero tracks each log a message and return an empty
    /// array instead of throwing.
    /// </summary>
    private RailClassificationSleeperGroup[] CreateSleeperGroups(Action<string> logAction)
    {
        int numTracks = Tracks.Length;
        double[]? sleeperCenterX = ECogApi.GetRuleSetVariable_ArrayDouble("SleeperCenterX");
        double[]? sleeperCenterY = ECogApi.GetRuleSetVariable_ArrayDouble("SleeperCenterY");
        double[]? sleeperCenterZ = ECogApi.GetRuleSetVariable_ArrayDouble("SleeperCenterZ");
        if (sleeperCenterX == null || sleeperCenterY == null || sleeperCenterZ == null)
        {
            logAction($"ERROR SleeperCenter array null");
            return Array.Empty<RailClassificationSleeperGroup>();
        }

        int n = Math.Min(sleeperCenterX.Length, Math.Min(sleeperCenterY.Length, sleeperCenterZ.Length));
        if (n == 0)
        {
            logAction("WARN zero sleepers detected");
            return Array.Empty<RailClassificationSleeperGroup>();
        }

        if (numTracks == 0)
        {
            logAction("WARN Cannot merge potential sleeper blobs without tracks.");
            return Array.Empty<RailClassificationSleeperGroup>();
        }

        logAction($"Projecting {n} potential sleeper blobs onto {numTracks} tracks...");

        return ProjectAndMergeSleeperCoordinates(logAction, sleeperCenterX, sleeperCenterY, sleeperCenterZ, n).ToArray();
    }

    /// <summary>
    /// An iterator, so nothing is projected or logged until it is enumerated. Each center lands in
    /// at most one bucket, that of the first accepting track. Tracks whose group has no data are
    /// logged and left out, so the position of a returned group does not match its index in Tracks.
    /// </summary>
    private IEnumerable<RailClassificationSleeperGroup> ProjectAndMergeSleeperCoordinates(Action<string> logAction, double[] xs, double[] ys, double[] zs, int n)
    {
        int numTracks = Tracks.Length;
        
        // collect projections per track
        List<ITrackProjectionResult>[] trackBuckets = new List<ITrackProjectionResult>[numTracks];
        for (int trackIndex = 0; trackIndex < numTracks; trackIndex++)
        {
            trackBuckets[trackIndex] = new List<ITrackProjectionResult>();
        }

        for (int pSleeper = 0; pSleeper < n; ++pSleeper)
        {
            if (TryProjectPotentialSleeper(xs[pSleeper], ys[pSleeper], zs[pSleeper], out SleeperProjection result))
            {
                trackBuckets[result.TrackIndex].Add(result.Projection);
            }
        }

        // next, for each track, sort the buckets
        for (int trackIndex = 0; trackIndex < numTracks; trackIndex++)
        {
            RailClassificationSleeperGroup trackResult = RailClassificationSleeperGroup.Create(trackIndex, Tracks[trackIndex], trackBuckets[trackIndex]);
            if (!trackResult.HasData)
            {
                logAction($" * track[{trackIndex}] without sleepers");
                continue;
            }

            int numSleepers = trackResult.SleeperItems.Count;
            int numSleeperPoints = trackResult.SleeperItems.Sum(s => s.SleeperProjections.Length);
            // The median spacing times 100 is logged as centimeters; e.g. a median of 0.6 logs
            // "~60cm".
            double sleeperDistanceCmMedian = trackResult.SleeperDistanceQuartiles.Median * 100.0;
            logAction($" * track[{trackIndex}] with {numSleepers} sleepers ({numSleeperPoints} points) at ~{sleeperDistanceCmMedian:F0}cm distance each. {trackResult.SleeperDistanceQuartiles}");

            yield return trackResult;
        }
    }

    /// <summary>
    /// Tries tracks in order and keeps the first projection whose lateral offset from the center is
    /// within half the cant base plus 0.5. For example, a cant base of 1.5 accepts offsets up to
    /// 1.25 either side. On false, result is null despite its non-nullable type, so read it only
    /// after true.
    /// </summary>
    private bool TryProjectPotentialSleeper(double x, double y, double z, out SleeperProjection result)
    {
        Brimeto.Rw.Core.VectorMath.Point3D point = new(x, y, z);

        result = null!;

        for (int trackIndex = 0; trackIndex < Tracks.Length; trackIndex++)
        {
            if (Tracks[trackIndex].TryProject(true, point, true, out ITrackProjectionResult projection))
            {
                // this allows us to discard false positives.
                double lateralOffsetFromCenter = projection.MeasureOffsetToCenter().Lateral;
                double halfCant = projection.CantBase / 2;
                if (!(Math.Abs(lateralOffsetFromCenter) > halfCant + 0.5))
                {
                    result = new SleeperProjection(trackIndex, projection);
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// eCognition produces many small cloud (most likely because of separate sleepers).
    /// Extracting the ballast here in very small boxes along each track would then
    /// result in a huge number of very small source clouds that slows down all
    /// subsequent processing steps. This method therefore deliberately extracts
    /// somewhat larger volumes to reduce the number of source clouds.
    /// </summary>
    private static Cloud? FilterBallastCloud(Cloud ballast, IEnumerable<BSplineTrack> tracks, Bounds2D box)
    {
        // Corners of the cross-section polygon: top-left, top-right, bottom-right, bottom-left in
        // the box's own X/Y.
        List<double[]> boxPoints = new(4)
        {
            new double[] { box.MinX, box.MaxY },
            new double[] { box.MaxX, box.MaxY },
            new double[] { box.MaxX, box.MinY },
            new double[] { box.MinX, box.MinY },
        };

        // as we have a constant boxClearance, we can pre-create this profile and reuse it for all blobs
        IClearanceProfile boxClearance = StraightLinesClearanceProfile.Create(string.Empty, boxPoints);

        // Length of each box along the track and the buffer passed to the bounding-box
        // computation; longer boxes mean fewer clouds to merge.
        const double boxLength = 5.0;
        const double boxBuffer = 0.05;

        List<Cloud> result = new();
        foreach (BSplineTrack track in tracks)
        {
            // extract as few aggregated point clouds per track as possible: we go along track and extract longitudinal boxes,
            // each boxed filtered along the entire height, and then we merge these many boxes into a single cloud.
            result.AddRange(ExtractBoxesAlongTrack(ballast, track, boxClearance, boxLength, boxBuffer));
        }

        // Null when no track produced a box; otherwise the per-box clouds from all tracks are
        // combined into one cloud.
        return result.Count != 0 ? new Cloud(result) : null;
    }

    /// <summary>
    /// Lazily steps along the track in boxLength strides from its internal begin station and yields
    /// one filtered view per box between the previous and current station. A next step that would
    /// land beyond the end, or leave less than 5% of boxLength before it, is moved onto the end.
    /// For example, begin 0 and end 10.2 give boxes 0–5 and 5–10.2, while end 12.2 gives 0–5, 5–10
    /// and 10–12.2. A track shorter than boxLength yields no box.
    /// </summary>
    private static IEnumerable<Cloud> ExtractBoxesAlongTrack(Cloud source, BSplineTrack track, IClearanceProfile boxClearance, double boxLength, double boxBuffer)
    {
        ITrackInfo previousTrackInfo = track.EvaluateAtInternalStation(track.InternalBeginStation);
        double stationCurr = track.InternalBeginStation + boxLength;
        double stationEnd = track.InternalEndStation;

        for (; stationCurr <= stationEnd; )
        {
            ITrackInfo currentTrackInfo = track.EvaluateAtInternalStation(stationCurr);
            OrientedBoundingBox3D obb = boxClearance.ComputeOientedBoundingBoxAlongTrack(track, previousTrackInfo, currentTrackInfo, boxBuffer);
            using FilterByBox filter = CreateFilter(obb);

            // The filter is disposed when the consumer resumes the iterator or stops enumerating,
            // so it outlives the construction of this Cloud.
            yield return new Cloud(source, filter);

            // Exact equality works because stationCurr is assigned stationEnd directly below.
            if (stationCurr.Equals(stationEnd)) // e.g. stationEnd < stationCurr + boxLength, therefore we're done
            {
                break;
            }

            previousTrackInfo = currentTrackInfo;
            stationCurr += boxLength;
            if (stationEnd - stationCurr < 0.05 * boxLength)
            {
                stationCurr = stationEnd;
            }
        }
    }

    /// <summary>
    /// Copies the box from the track geometry's point and vector types into the same-named types
    /// that the filter constructor takes.
    /// </summary>
    private static FilterByBox CreateFilter(OrientedBoundingBox3D obb)
    {
        Brimeto.Rw.Core.VectorMath.Point3D origin = obb.Origin;
        Brimeto.Rw.Core.VectorMath.Vector3D axis1 = obb.Axis1;
        Brimeto.Rw.Core.VectorMath.Vector3D axis2 = obb.Axis2;
        Brimeto.Rw.Core.VectorMath.Vector3D axis3 = obb.Axis3;
        return new FilterByBox(new Point3D(origin.X, origin.Y, origin.Z), new Vector3D(axis1.X, axis1.Y, axis1.Z), new Vector3D(axis2.X, axis2.Y, axis2.Z), new Vector3D(axis3.X, axis3.Y, axis3.Z));
    }

    /// <summary>
    /// Pairs an accepted projection with the index of the track that produced it, which selects its
    /// bucket.
    /// </summary>
    private sealed record SleeperProjection(int TrackIndex, ITrackProjectionResult Projection);
}
