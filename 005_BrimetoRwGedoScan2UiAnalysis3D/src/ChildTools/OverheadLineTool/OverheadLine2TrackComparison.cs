/*
 * Measures how far an overhead line lies from a track. At stations spaced PointDistance apart, the
 * track centre is projected onto the line and the result is split into lateral and height offsets,
 * which are stored in Offsets along with running minimum and maximum values. A calculation runs
 * when Track is set to a different non-null instance, including in the constructor, and when
 * PointDistance changes. The sampled range is limited to the track and to where the line's ends
 * project onto it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Brimeto.Rw.Core.Interpolation.Parametric;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Lines;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool;

  public class OverheadLine2TrackComparison
  {
    private ILinkedTrack _track;
    private double _pointDistance;

    public OverheadLine2TrackComparison(OverheadLine overheadLine, ILinkedTrack track, double pointDistance = 1, double[] stationMinMax = null!)
    {
      ArgumentNullException.ThrowIfNull(track, nameof(track));
      // With no interval given, the track's own begin and end stations are used; a passed array is
      // kept by reference, and GetDeviation clamps its entries in place.
      StationMinMax = stationMinMax ?? [track.Track.InternalBeginStation, track.Track.InternalEndStation];
      Offsets = [];
      OverheadLine = overheadLine;
      _pointDistance = pointDistance;
      // Assigned last because the Track setter runs GetDeviation, which reads OverheadLine,
      // PointDistance and StationMinMax; _track is still null here, so this first calculation
      // always runs.
      Track = track;
    }

    /// <summary>
    ///   Sets and retrieves the linked track of this comparison.
    /// </summary>
    public ILinkedTrack Track
    {
      get => _track;
      set
      {
        // Assigning the same instance again keeps the current results without recomputing.
        if (ReferenceEquals(_track, value))
        {
          return;
        }

        _track = value;

        // A null track is stored but triggers no calculation, so Offsets and the deviations keep
        // their previous values.
        if (value is null)
        {
          return;
        }

        GetDeviation(value.Track, OverheadLine, PointDistance, StationMinMax);
      }
    }

    /// <summary>
    ///   Set and return the distance between projection points on the synthetic overhead line used for comparison with track.
    /// </summary>
    public double PointDistance
    {
      get => _pointDistance;
      set
      {
        // Changes within one millionth count as equal, so tiny floating-point differences do not
        // trigger a full recalculation.
        if (Math.Abs(_pointDistance - value) > 0.000001)
        {
          _pointDistance = value;
          if (Track is not null)
          {
            GetDeviation(Track.Track, OverheadLine, _pointDistance, StationMinMax);
          }
        }
      }
    }

    public OverheadLine OverheadLine { get; }

    /// <summary>
    ///   Gets the station min/max interval set for this comparison.
    /// </summary>
    public double[] StationMinMax { get; }

    [SuppressMessage("ReSharper", "ReturnTypeCanBeEnumerable.Global", Justification = "Using List<> as the return type allows DataGrid to bind to a copy of the list, which is what we want here.")]
    public List<OverheadLineAnalysis.OverheadLineTrackPoint> Offsets { get; }

    /// <summary>
    ///   Gets the number of poles in our overheadline.
    /// </summary>
    public int NumberOfPoles => OverheadLine.Points.Count;

    /// <summary>
    ///   Gets the minimum lateral deviation to the track projection points.
    /// </summary>
    public double MinDeviationLateral { get; private set; }

    /// <summary>
    ///   Gets the minimum height deviation to the track projection points.
    /// </summary>
    public double MinDeviationHeight { get; private set; }

    /// <summary>
    ///   Gets the maximum lateral deviation to the track projection points.
    /// </summary>
    public double MaxDeviationLateral { get; private set; }

    /// <summary>
    ///   Gets the maximum height deviation to the track projection points.
    /// </summary>
    public double MaxDeviationHeight { get; private set; }

    private void GetDeviation(BSplineTrack track, OverheadLine line, double pointDistance, IList<double> stationMinMax)
    {
      // Results are rebuilt from scratch. Minima start at double.MaxValue and maxima at
      // double.MinValue, so they stay there when no point is accepted.
      Offsets.Clear();
      MinDeviationLateral = double.MaxValue;
      MaxDeviationLateral = double.MinValue;
      MinDeviationHeight = double.MaxValue;
      MaxDeviationHeight = double.MinValue;

      var proj = line.Projection;
      // New inserted names continue after the highest existing inserted number; for example, a
      // line holding I3 and I7 gets new points starting at I8.
      var currentPointNumber = GetCurrentPointNumber(OverheadLinePointType.Inserted, line);

      // correct min/max working range according to the track.
      // The positions in min/max are relative to the whole data set, whereas the positions of the track are relative to our monitored track.
      if (stationMinMax[0] < track.InternalBeginStation)
      {
        // This writes into the passed list, which is the StationMinMax array, so the property
        // shows the clamped bounds afterwards.
        stationMinMax[0] = track.InternalBeginStation;
      }

      if (stationMinMax[1] > track.InternalEndStation)
      {
        stationMinMax[1] = track.InternalEndStation;
      }

      var range = GetReasonableStationRange(track, line, stationMinMax);
      var minStation = range.minStation;
      var maxStation = range.maxStation;

      // step through track at chosen point distance
      for (var station = minStation; station <= maxStation; station += pointDistance)
      {
        // Stations run minStation, minStation + pointDistance and so on up to maxStation; for
        // example, 10 to 12 at 0.5 gives 10, 10.5, 11, 11.5 and 12. pointDistance has to be
        // positive for the loop to end.
        var eval = track.EvaluateAtInternalStation(station);
        // The track centre is projected onto the overhead line; stations with no valid projection
        // are skipped and use up no point number.
        var res = proj.Project(eval!.TrackCenter);
        if (!res.IsValid())
        {
          continue;
        }

        // The projection direction is split into its components along the track's right and upward
        // directions, giving the lateral and height offsets.
        var offsetVec = res.ProjectionDirection;
        var offsetLateral = offsetVec.DotProduct(eval.DirectionRight);
        var offsetHeight = offsetVec.DotProduct(eval.DirectionUpwards);

        // suppress numbers above 100, since we are most likely derogating the same part of the track/overheadline 
        if (Math.Abs(offsetLateral) > 100 || Math.Abs(offsetHeight) > 100)
        {
          continue;
        }

        // Each accepted station records the offsets, the track evaluation and a new inserted point
        // at the projected position; the number only increments here, so names stay consecutive.
        Offsets.Add(new OverheadLineAnalysis.OverheadLineTrackPoint(new CoordinateOffset(offsetLateral, offsetHeight),
          eval, new OverheadLinePoint("I" + currentPointNumber++, OverheadLinePointType.Inserted, res.PointOnSpline)));
        if (offsetLateral > MaxDeviationLateral)
        {
          MaxDeviationLateral = offsetLateral;
        }

        if (offsetLateral < MinDeviationLateral)
        {
          MinDeviationLateral = offsetLateral;
        }

        if (offsetHeight > MaxDeviationHeight)
        {
          MaxDeviationHeight = offsetHeight;
        }

        if (offsetHeight < MinDeviationHeight)
        {
          MinDeviationHeight = offsetHeight;
        }
      }
    }

    /// <summary>
    /// Calculates a more reasonable station range for this comparison based on the track, the line and the provided station range.
    /// </summary>
    /// <returns>The calculated station range based on the track, the line and minMax.</returns>
    private static (double minStation, double maxStation) GetReasonableStationRange(BSplineTrack track, OverheadLine? ohl, IList<double> minMax)
    {
      var minStation = Math.Max(minMax[0], track.InternalBeginStation);
      var maxStation = Math.Min(minMax[1], track.InternalEndStation);

      if (ohl?.Line is not { } spline)
      {
        return (minStation, maxStation);
      }

      var beginPoint = spline.EvaluateAtIndex(0);
      var endPoint = spline.EvaluateAtIndex(spline.NumDataPoints - 1);

      // If either end of the line fails to project onto the track, the track-clamped range is
      // returned unchanged.
      if (!track.TryProject(true, beginPoint, true, out var beginResult) || !track.TryProject(true, endPoint, true, out var endResult))
      {
        return (minStation, maxStation);
      }

      // Min and Max make the result independent of the line's direction: with a range of 100 to
      // 300 and ends projecting to 250 and 120, the result is 120 to 250. If the line lies outside
      // the range, min can exceed max, and the sampling loop runs zero times.
      var minStationOverheadLine = Math.Min(beginResult!.InternalStation, endResult!.InternalStation);
      var maxStationOverheadLine = Math.Max(beginResult.InternalStation, endResult.InternalStation);

      minStation = Math.Max(minStation, minStationOverheadLine);
      maxStation = Math.Min(maxStation, maxStationOverheadLine);

      return (minStation, maxStation);
    }

    /// <summary>
    ///   Convenience method retrieving the current number for a point of the specified type (inserted or projected), such
    ///   that we can set all other points in the monitored line(s) to be actually numbered.
    /// </summary>
    /// <param name="type">The type of the point for which to retrieve the current number.</param>
    /// <param name="line">The line for which to retrieve the current point number.</param>
    public static int GetCurrentPointNumber(OverheadLinePointType type, OverheadLine line)
    {
      ArgumentNullException.ThrowIfNull(line, nameof(line));
      var pointNumbers = line.Points.Where(p => p.Type == type).Select(p => p.PointNumber);
      var startChar = type switch
      {
        OverheadLinePointType.Inserted => 'I',
        OverheadLinePointType.Projected => 'P',
        OverheadLinePointType.Closest => 'L',
        _ => 'C'
      };

      var highestNumber = 0;
      foreach (var number in pointNumbers)
      {
        // Points of the right type whose number starts with another letter are ignored.
        if (number[0] != startChar)
        {
          continue;
        }

        // The text after the letter is parsed with the invariant culture, and unparsable entries
        // are skipped; for example, I2, I10 and Ix give 11, and no matching points give 1.
        if (int.TryParse(number[1..], NumberStyles.Any, CultureInfo.InvariantCulture, out var parsedNumber))
        {
          highestNumber = highestNumber < parsedNumber ? parsedNumber : highestNumber;
        }
      }

      return highestNumber + 1;
    }
  }
