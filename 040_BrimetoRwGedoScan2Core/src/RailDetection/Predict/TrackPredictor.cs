/*
 * Predicts how a track continues beyond the rail points already detected, either as a single next
 * point or as a short B-spline track reaching ahead. Both paths take the newest local track data
 * from the detection results, oldest first. They extrapolate in a straight line when only one or
 * two points exist and along a circle through the last three track centres otherwise. They then
 * fit a LocalBSplineTrack through the existing and extrapolated points. Step size, reference gauge
 * and base cant all come from the settings given at construction, and the class holds no other
 * state, so its methods may be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Extrapolation;
using Brimeto.Rw.Core.Interpolation.Parametric;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.GedoScan2.Core.RailDetection.Predict;

/// <summary>
///     Predicts the upcoming geometry (of a given track) from rail points on previous slices.
/// </summary>
public class TrackPredictor
{
    /// <summary>
    ///     Number of track slice distances the prediction will span (unless that exceeds <see cref="MaximumPredictionLength"/>).
    /// </summary>
    public const double PredictionLengthStepSizeFactor = 35;

    /// <summary>
    ///     Maximum length a prediction spans, independent of any step size.
    /// </summary>
    public const double MaximumPredictionLength = 100;

    /// <summary>
    ///     Settings used.
    /// </summary>
    private readonly ITrackDetectorSettings _settings;

    /// <summary>
    /// Creates a <see cref="TrackPredictor"/>.
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    public TrackPredictor(ITrackDetectorSettings settings)
    {
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
    }

    /// <summary>
    /// Predicts a local track point located one 'step size' ahead of the last provided point.
    /// </summary>
    /// <param name="existingData">List of existing points that have already been completed in a ghosttrack chain.</param>
    /// <returns>Predicted next ghosttrack point. Never returns null. Will throw exception if no existing points are given.</returns>
    public LocalTrackData PredictPoint(IReadOnlyList<DetectionResult> existingData)
    {
        double step = _settings.StepSize;
        double gauge = _settings.ReferenceGauge,
            cant = _settings.BaseCant;
        // Takes at most the three newest points, oldest first, so previous[^1] is the latest
        // detection.
        List<LocalTrackData> previous = GetPreviousPoints(existingData, 3);

        int np = previous.Count;
        // An empty or null list leaves no point to extend from, so this method throws rather than
        // return null.
        if (np == 0)
        {
            throw new InvalidOperationException("no existing track data?"); // shouldn't happen
        }

        LocalTrackData lastPoint = previous[^1];
        // The chainage advances by exactly one step, e.g. 120.0 with a step of 0.5 gives 120.5;
        // alpha, half the step (0.25 here), is passed to both the circular extrapolation and the
        // spline.
        double chainage = lastPoint.LocalChainageEstimate + step;
        double offset = step, // exactly the step size, because of planned regularity of track detection
            alpha = offset / 2;
        // With one or two points no circle can be fitted, so the next centre is placed one step
        // along Axis2 of a system built from the direction between the two points, or from the
        // single point's forward direction, keeping the last point's gauge and cant.
        if (np <= 2)
        {
            CoordinateSystem3D system = PredictCoordinateSystemLinear(previous);
            Point3D pointLinear = lastPoint.TrackCenter + system.Axis2 * step;
            return new LocalTrackData(chainage, system, pointLinear, lastPoint.Gauge, lastPoint.CantBase);
        }

        // With three points the track centres define the circle followed for one step; the
        // extrapolated point is appended after the three existing ones, so the spline runs from
        // the oldest existing point through the new one.
        CircularExtrapolation extrapolator =
            new(previous.Select(s => s.TrackCenter),
                alpha);
        TrackDataPoint extrapolated = ExtrapolateCircular(step, lastPoint, extrapolator);

        List<TrackDataPoint> predictionPoints = previous.Select(ToTrackDataPoint).ToList();
        predictionPoints.Add(extrapolated);

        LocalBSplineTrack track = new(predictionPoints, alpha, BSplineTrackSource.Brimeto,
            gauge, cant, previous[0].LocalChainageEstimate);

        // The spline is evaluated at parameter 1.0, and its centre, gauge and right, forward and
        // up directions form the returned point, while the cant comes from the last existing point
        // rather than the settings' base cant used to build the spline.
        ILocalTrackInfo prediction = track.EvaluateAtParametric(1.0);
        return ToLocalTrackData(prediction, lastPoint.CantBase, chainage);
    }

    /// <summary>
    /// Predict a track spanning one step ahead of <paramref name="startPoint"/>.
    /// </summary>
    /// <param name="startPoint">Optional existing starting point.</param>
    /// <param name="tDataEnd">Parameter marking end of actual data. Anything behind that value was defined by the existing points. Out parameter.</param>
    /// <param name="tOneStep">Parameter marking the position of a point one 'step' further along. Out parameter.</param>
    /// <returns>Predicted track.
    /// Will return <c>null</c> only if there is no existing data to base prediction on.</returns>
    public BSplineTrack? PredictTrack(DetectionResult startPoint, out double tDataEnd, out double tOneStep)
    {
        double step = _settings.StepSize,
            gauge = _settings.ReferenceGauge,
            cant = _settings.BaseCant;

        // A null start point, or one without local track data, yields null with both out
        // parameters set to -1.
        LocalTrackData? current = startPoint?.LocalTrackData;
        if (current is null)
        {
            // no data to base prediction on
            tDataEnd = tOneStep = -1;
            return null;
        }

        double alpha = step / 2;
        // Both points lie along Axis2 of the start point's own coordinate system: one 0.01 behind
        // the centre, so the spline has data before the start, and one a full step ahead.
        List<TrackDataPoint> predictionPoints = new(2)
        {
            ExtrapolateLinear(-0.01, current.CoordinateSystem, current), // some data for proper extrapolation initialization in the next step
            ExtrapolateLinear(step, current.CoordinateSystem, current)
        };

        double startChainage = startPoint!.LocalTrackData.LocalChainageEstimate;
        Point3D[] predictionPointsCoordinates = predictionPoints.Select(static s => s.GetPoint()).ToArray();
        // The 2D distance between the two points, about the step plus 0.01, sets the chainage
        // range, which runs from the start point's chainage estimate to that amount beyond it.
        double predictionLength = predictionPoints[0].GetPoint().Distance2D(predictionPoints.Last().GetPoint());
        ChainageLine chainageInfo = new(predictionPointsCoordinates, alpha,
            startChainage, startChainage + predictionLength);
        LocalBSplineTrack track = new(predictionPoints, alpha, BSplineTrackSource.Brimeto, gauge, cant, startChainage);

        // The out parameters are fixed here because the spline holds only the two points: 0.0
        // marks the data end and 1.0 the point one step ahead.
        tDataEnd = 0.0;
        tOneStep = 1.0;
        return new BSplineTrack(track, chainageInfo);
    }

    /// <summary>
    ///     Predict track based on detection results already in hand.
    /// </summary>
    /// <param name="existingData">List of existing points that have already been completed in a ghosttrack chain.</param>
    /// <param name="maxItems">Maximum number of elements from <paramref name="existingData"/> that will actually be used.</param>
    /// <param name="tDataEnd">Parameter marking end of actual data. Anything behind that value was defined by the existing points. Out parameter.</param>
    /// <param name="tOneStep">Parameter marking the position of a point one 'step' further along. Out parameter.</param>
    /// <returns>Predicted track.
    /// Will return <see langword="null"/> if <i>existingData</i> does not contain any existing track data points (anymore).
    /// </returns>
    public BSplineTrack? PredictTrack(IReadOnlyList<DetectionResult> existingData, int maxItems, out double tDataEnd, out double tOneStep)
    {
        double step = _settings.StepSize,
            gauge = _settings.ReferenceGauge,
            cant = _settings.BaseCant;

        // Both out parameters start at -1, so every early null return leaves them at that value.
        tDataEnd = tOneStep = -1;

        // A null list, an empty list or a non-positive step size ends here with null.
        if (existingData == null
            || step <= 0) // somehow a weird state
            return null;

        int ned = existingData.Count;

        if (ned == 0)
            return null;

        LocalTrackData lastExisting = existingData[ned - 1].LocalTrackData;

        double alpha = step / 2;
        // Up to maxItems of the newest points form the start of the spline, oldest first; the
        // circular extrapolation below always uses only the last three.
        List<LocalTrackData> previous = GetPreviousPoints(existingData, maxItems);
        List<TrackDataPoint> predictionPoints = previous.Select(ToTrackDataPoint).ToList();

        // also extend the subset by one more point to be able to evaluate the spline closer to the end ("tDataEnd")
        double predictionLength = Math.Min(PredictionLengthStepSizeFactor * step, MaximumPredictionLength);
        // The nominal prediction length is 35 steps capped at 100, e.g. 17.5 for a step of 0.5 and
        // 100 for a step of 5. With one or two existing points the track is extended in a straight
        // line by two points, one at a single step and one at the full prediction length.
        if (ned <= 2)
        {
            var extrapolationSystem = PredictCoordinateSystemLinear(GetPreviousPoints(existingData, 2));
            var latestDataPoint = existingData[ned - 1].LocalTrackData;
            predictionPoints.Add(ExtrapolateLinear(step, extrapolationSystem, latestDataPoint));
            predictionPoints.Add(ExtrapolateLinear(predictionLength, extrapolationSystem, latestDataPoint));
        }
        else
        {
            List<Point3D> trackDataForCircularExtrapolation = GetPreviousPoints(existingData, 3)
                .Select(static s => s.TrackCenter)
                .ToList();

            // Example for the limit below: with a step of 0.5 and a nominal length of 17.5, a
            // circle radius of 300 leaves 17.5, a radius of 50 cuts it to 5, and a radius of 5
            // would give 0.5 but is raised to the floor of two steps, 1.0.
            if (trackDataForCircularExtrapolation.Count == 3)
            {
                // make sure the length of the predicted track is not too long - if the 3 points you take to predict are in a narrow curve, don't extend it too far
                Circle3D circleFromThree = new(
                    trackDataForCircularExtrapolation[0],
                    trackDataForCircularExtrapolation[1],
                    trackDataForCircularExtrapolation[2]);

                // limit prediction length to a tenth of the circle radius (but at least 2 steps into the future, so something can happen)
                predictionLength = Math.Max(2 * step, Math.Min(predictionLength, 0.1 * circleFromThree.Radius));
            }

            // The first extrapolation goes one step beyond the newest existing point along the
            // circle through the last three centres, and it becomes the appended point one step
            // ahead.
            CircularExtrapolation extrapolator = new(trackDataForCircularExtrapolation, alpha);

            // extrapolate first point using existing track data
            TrackDataPoint extrapolated = ExtrapolateCircular(step, lastExisting, extrapolator);
            predictionPoints.Add(extrapolated);

            // extrapolate more points (up to prediction length) extending previously predicted points
            for (int i = 1; i * step < predictionLength; ++i)
            {
                // Each pass appends the previous extrapolation to the point list and rebuilds the
                // circle from the whole growing list, then extends it by another step; only the
                // final result is kept. The length here is at least two steps, so the loop runs at
                // least once, e.g. 34 passes for a length of 17.5 and a step of 0.5.
                trackDataForCircularExtrapolation.Add(extrapolated.GetPoint());

                extrapolator = new CircularExtrapolation(trackDataForCircularExtrapolation, alpha);
                extrapolated = ExtrapolateCircular(step, lastExisting, extrapolator);
            }

            // After this, predictionPoints ends with the one-step point followed by the farthest
            // extrapolation.
            predictionPoints.Add(extrapolated);
        }

        // Chainage begins at the oldest point used and ends at that estimate plus the spline's 2D
        // length.
        double startChainage = previous[0].LocalChainageEstimate;
        LocalBSplineTrack track = new(predictionPoints, alpha, BSplineTrackSource.Brimeto, gauge, cant, startChainage);
        BSpline referenceSpline = track.ReferenceSpline;
        _ = referenceSpline.NumDataPoints;

        // Counting from the end of the spline's data points, the last two are the appended
        // predictions, so the knot three from the end belongs to the newest existing point and the
        // knot two from the end to the point one step ahead.
        tDataEnd = referenceSpline.KnotValueForIndex(referenceSpline.NumDataPoints - 3);
        tOneStep = referenceSpline.KnotValueForIndex(referenceSpline.NumDataPoints - 2);

        var predictionPointsCoordinates = predictionPoints.Select(static s => s.GetPoint());
        double splineLength = track.ReferenceSpline.Length2D();
        double maxChainage = startChainage + splineLength;
        ChainageLine chainageInfo = new(predictionPointsCoordinates, alpha, startChainage, maxChainage);

        return new BSplineTrack(track, chainageInfo);
    }

    /// <summary>
    /// Walks the list backwards to collect up to n of the newest entries, then reverses them into
    /// oldest-first order; a null list or an n of zero yields an empty list, and a negative n
    /// throws when the list capacity is set.
    /// </summary>
    private static List<LocalTrackData> GetPreviousPoints(IReadOnlyList<DetectionResult> existingData, int n)
    {
        List<LocalTrackData> previous = new(n);
        if (existingData != null)
        {
            for (int i = existingData.Count - 1; i >= 0 && previous.Count < n; i--)
            {
                previous.Add(existingData[i].LocalTrackData);
            }
        }

        previous.Reverse();
        return previous;
    }

    /// <summary>
    /// Calculates predicted coordinate system using available points of existing local track data.
    /// </summary>
    private static CoordinateSystem3D PredictCoordinateSystemLinear(List<LocalTrackData> previous)
    {
        // With two points the forward direction is the normalised vector from the older to the
        // newer centre; with one it is that point's own forward direction, and an empty list
        // throws on the index. Inclination always comes from the newest point.
        int count = previous.Count;

        Vector3D forwards =
            count == 2 ? new Vector3D(previous[0].TrackCenter, previous[1].TrackCenter).Normalize() : previous[0].CoordinateSystemForward;

        LocalTrackData newest = previous[count - 1];
        return new CoordinateSystem3D(forwards, newest.InclinationCw);
    }

    private static TrackDataPoint ToTrackDataPoint(LocalTrackData s)
    {
        // Keeps only the centre, inclination and gauge; the coordinate axes and chainage are
        // dropped.
        Point3D track = s.TrackCenter;

        return new TrackDataPoint(track.X, track.Y, track.Z,
            s.InclinationCw, s.Gauge);
    }

    /// <summary>
    /// Converts predicted local track info to local track data.
    /// </summary>
    /// <param name="localChainageEstimate">Chainage estimate.</param>
    private static LocalTrackData ToLocalTrackData(ILocalTrackInfo ti, double cantBase,
        double localChainageEstimate)
    {
        CoordinateSystem3D system = new(ti.DirectionRight, ti.DirectionForward, ti.DirectionUpwards);

        return new LocalTrackData(localChainageEstimate, system, ti.TrackCenter,
            ti.Gauge, cantBase);
    }

    private static TrackDataPoint ExtrapolateCircular(double distance, LocalTrackData last,
        CircularExtrapolation extrapolator)
    {
        // The extrapolated centre takes the inclination and gauge of the last existing point, so
        // these stay constant over the predicted stretch.
        Point3D extrapolated = extrapolator.ExtrapolateEndPoint(distance);

        return new TrackDataPoint(extrapolated.X, extrapolated.Y, extrapolated.Z,
            last.InclinationCw, last.Gauge);
    }

    private static TrackDataPoint ExtrapolateLinear(double distance, CoordinateSystem3D system, LocalTrackData dp)
    {
        // Moves the centre along Axis2 by the given distance, which may be negative to step
        // backwards; inclination and gauge are copied from the source point.
        Point3D extrapolated = dp.TrackCenter + distance * system.Axis2;
        return new TrackDataPoint(extrapolated.X, extrapolated.Y, extrapolated.Z, dp.InclinationCw, dp.Gauge);
    }
}
