/*
 * Builds a design-time track detector filled with random sample data. The detector gets a fresh
 * point-cloud view model. A straight track of 5 to 19 sections, spaced 5 units apart, starts at a
 * random origin with a random heading, slope and roll. Every section except the last goes into
 * TrackData. The last section is passed to UpdateDetectionResult as the current result, and the
 * settings panel starts collapsed.
 */
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.RailDetection;
using Brimeto.Rw.Wpf.SdeViewer;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector;

public class DesignTrackDetectorViewModel : TrackDetectorTool
{
    public DesignTrackDetectorViewModel()
        : base(new PointCloud3DViewModel())
    {
        var rnd = new Random();

        var startX = rnd.NextDouble() * 45_000_000;
        var startY = rnd.NextDouble() * 55_000_000;
        var startZ = rnd.NextDouble() * 300;

        // The heading is drawn from two Gaussian samples and has no vertical part, so every
        // horizontal direction is equally likely.
        var initialDirection = new Vector3D(
            rnd.NextGaussian(),
            rnd.NextGaussian(),
            0);

        // Normalizing before the slope is added keeps the horizontal part at length 1. The Z value
        // then acts as a rise per unit of horizontal travel, between -0.05 and 0.05.
        initialDirection = initialDirection.Normalize();
        var slope = rnd.NextDouble() * 0.1 - 0.05;
        initialDirection = new Vector3D(initialDirection.X, initialDirection.Y, slope);

        var initialRoll = rnd.NextDouble() * 0.34 - 0.17;

        var initialOrientation = new CoordinateSystem3D(initialDirection, initialRoll);

        var sectionCount = rnd.Next(5, 20);
        for (var i = 0; i < sectionCount; ++i)
        {
            // Each centre lies 5 * i along the sloped direction, so neighbouring centres are
            // slightly more than 5 apart. With slope 0.05 the gap is about 5.006.
            var center = new Point3D(startX, startY, startZ) + 5 * i * initialDirection;
            var localTrackData = new LocalTrackData(
                EstimateLocalChainage(TrackData.LastOrDefault(), center),
                initialOrientation,
                center,
                1.435,
                1.5);

            TrackData.Add(new(localTrackData, rnd.NextDouble()));
        }

        // The loop always runs at least once, so there is a last item. It is removed from the list
        // and becomes the current detection result instead of a list entry.
        var lastResult = TrackData.LastOrDefault();
        TrackData.RemoveAt(TrackData.Count - 1);
        UpdateDetectionResult(lastResult, true);
        Settings.IsExpanded = false;
    }

    /// <summary>
    /// The first section gets chainage 0. Each later one adds the straight-line distance from the
    /// previous centre, giving roughly 0, 5, 10 and so on.
    /// </summary>
    private static double EstimateLocalChainage(DetectionResult? previous, Point3D currentCenter)
    {
        if (previous?.LocalTrackData is not { } previousData)
        {
            return 0;
        }

        return previousData.LocalChainageEstimate + previousData.TrackCenter.Distance(currentCenter);
    }
}
