/*
 * Turns a click on a rail into the local track data of a new track by projecting the click onto a
 * known track and shifting it by half the cant base across towards the other rail. A click against
 * an estimated track takes its chainage from the projection. A click against the primary track
 * gets chainage 0 and is rejected when it lies too near that track. Failures come back as a
 * DetectionResult with no track data and an issue code rather than as exceptions.
 */
using System;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.GedoScan2.Core.RailDetection.Predict;

public static class UserClickRailPredictor
{
    public static DetectionResult TryPredictFromEstimated(BSplineTrack estimatedTrack, Point3D p, Side clickedRail)
    {
        if (estimatedTrack is null)
        {
            return new DetectionResult(null, TrackDetectionIssue.UnknownError);
        }

        ILocalTrackProjectionResult projection = estimatedTrack.LocalTrackProjection.Project(p, true);

        // A projection at or past the spline's end (parametric location 1.0 or more) is still
        // accepted, so clicks just beyond the estimated track's end can be placed.
        bool isCloseEnough = projection.IsValid() || projection.ParametricSplineLocation >= 1.0;
        if (!isCloseEnough) // weird edge 0.9999999999 case: we are working with doubles so we can exactly be at the end
        {
            // as the local track projection is not rectangular, may return invalid even though there would be a "perpendicular" projection
            return new DetectionResult(null, TrackDetectionIssue.NotPerpendicularToPrimaryTrack);
        }

        return PredictFromClick(estimatedTrack, p, clickedRail, projection, true);
    }

    public static DetectionResult TryPredictFromPrimaryTrack(BSplineTrack primaryTrack, Point3D p, Side clickedRail,
        ITrackDetectorSettings? settings)
    {
        if (primaryTrack is null)
        {
            return new DetectionResult(null, TrackDetectionIssue.NoPrimaryTrack);
        }

        if (!primaryTrack.TryProject(true, p, true, out ITrackProjectionResult? projection))
        {
            return new DetectionResult(null, TrackDetectionIssue.NotPerpendicularToPrimaryTrack);
        }

        // The lateral offset of the clicked point from the primary track centre decides whether
        // the click would repeat a rail of that track.
        if (IsTooClose(projection.MeasureOffsetToCenter(true, true), clickedRail, primaryTrack))
        {
            return new DetectionResult(null, TrackDetectionIssue.TooCloseToPrimaryTrack);
        }

        return PredictFromClick(primaryTrack, p, clickedRail, projection, false, settings);
    }

    private static DetectionResult PredictFromClick(BSplineTrack track, Point3D p, Side clickedRail,
        ILocalTrackProjectionResult projection, bool chainageFromProjection, ITrackDetectorSettings? settings = null)
    {
        // Settings, when given, override the track's reference gauge and base cant; the
        // estimated-track path passes none, so it always uses the track's own values.
        double gauge = settings?.ReferenceGauge ?? track.ReferenceGauge,
            cant = settings?.BaseCant ?? track.BaseCant;

        return clickedRail switch
        {
            Side.Left => PredictFromLeft(p, projection, gauge, cant, chainageFromProjection),
            Side.Right => PredictFromRight(p, projection, gauge, cant, chainageFromProjection),
            _ => throw new ArgumentOutOfRangeException(nameof(clickedRail), clickedRail, null)
        };
    }

    private static bool IsTooClose(CoordinateOffset offset, Side clickedRail, BSplineTrack primaryTrack)
    {
        double lateral = offset.Lateral;
        // A left click is rejected for lateral offsets between -1.75 and 0.75 times BaseCant, and
        // a right click between -0.75 and 1.75 times. Example with a BaseCant of 1.5: a left click
        // at 1.0 is under 1.125 and rejected, while one at -3.0 is below -2.625 and accepted.
        bool isSameRail = clickedRail switch
        {
            Side.Left when lateral > 0 => // from left, we expect the left rail `between` the track center and the right rail, thus not too close
                lateral < primaryTrack.BaseCant * 0.75,
            Side.Right when lateral > 0 =>
                lateral < primaryTrack.BaseCant * 1.75,
            Side.Left => // from left, we expect the left rail `behind` the track center, thus not too close
                lateral > -primaryTrack.BaseCant * 1.75,
            Side.Right =>
                lateral > -primaryTrack.BaseCant * 0.75,
            _ => Math.Abs(lateral) < primaryTrack.ReferenceGauge
        };

        return isSameRail;
    }

    private static DetectionResult PredictFromLeft(Point3D left, ILocalTrackProjectionResult projection, double gauge, double cantBase, bool chainageFromProjection)
    {
        // The new centre lies half the cant base along DirectionRight from the clicked left rail,
        // with its axes taken from the projection.
        Point3D newTrackCenter = left + (cantBase / 2) * projection.DirectionRight;
        CoordinateSystem3D system = new(projection.DirectionRight, projection.DirectionForward, projection.DirectionUpwards);
        LocalTrackData trackData = new(chainageFromProjection ? projection.LocalStation : 0, system, newTrackCenter,
            gauge, cantBase);

        return new DetectionResult(trackData, 0.0);
    }

    private static DetectionResult PredictFromRight(Point3D right, ILocalTrackProjectionResult projection, double gauge, double cantBase, bool chainageFromProjection)
    {
        // Mirrors the left case: the centre lies half the cant base against DirectionRight from
        // the clicked right rail.
        Point3D newTrackCenter = right - (cantBase / 2) * projection.DirectionRight;
        CoordinateSystem3D system = new(projection.DirectionRight, projection.DirectionForward, projection.DirectionUpwards);
        LocalTrackData trackData = new(chainageFromProjection ? projection.LocalStation : 0, system, newTrackCenter,
            gauge, cantBase);

        return new DetectionResult(trackData, 0.0);
    }
}
