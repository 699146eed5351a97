/*
 * Builds a new track whose geometry comes from a surveyed track and whose metadata comes from a
 * design track, with every metadata chainage moved onto the surveyed track's stations. TestMerge
 * first decides whether the two tracks overlap by at least MinSharedRange and lie within
 * MaxDistanceTolerance of each other at both ends of that overlap. The constructor refuses to
 * build a factory unless that test passes. CreateTrack then samples the surveyed track to learn
 * how design stations map to surveyed stations, re-stations the design metadata with that mapping,
 * and trims the surveyed geometry to the span of the horizontal design elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Track.Metadata;

namespace Brimeto.Rw.IO.Track.Factory
{
  /// <summary>
  /// The factory can create a new <see cref="BSplineTrack"/> by combining a 
  /// measured track with the design track. The point data will come from the 
  /// measured track and the metadata from the design track.
  /// </summary>
  public sealed class MeasuredTrackWithDesignMetadataFactory : IBSplineTrackFactory
  {
    /// <summary>
    /// Outcome of TestMerge; only Valid and ValidPartial let the constructor succeed.
    /// </summary>
    public enum MergeTestResult
    {
      Valid,
      ValidPartial,
      MeasuredTrackTooFarAway,
      Failed
    }

    /// <summary>
    /// Upper bound for the larger of the absolute lateral and height offsets measured at either end
    /// of the shared range.
    /// </summary>
    private const double MaxDistanceTolerance = 10d;
    /// <summary>
    /// Shortest shared local station range accepted; a shorter overlap makes TestMerge return
    /// Failed.
    /// </summary>
    private const double MinSharedRange = 10d;
    /// <summary>
    /// Station spacing of the samples taken along the surveyed track, and also the step used to
    /// extend the sampled mapping by one point at each end.
    /// </summary>
    private const double StepSize = 1d;
    private readonly BSplineTrack _measuredTrack, _designTrack;
    private readonly bool _useDesignChainage;

    /// <summary>
    /// Checks that the tracks overlap over at least MinSharedRange and that the design track centre
    /// at each end of the overlap lies close to the surveyed track, both sideways and in height.
    /// For example, offsets of 0.4 at the start and 12 at the end give 12, which exceeds 10 and
    /// yields MeasuredTrackTooFarAway. Tracks that pass give ValidPartial when the overlap starts
    /// exactly at the design begin station or ends exactly at the design end station, and Valid
    /// otherwise.
    /// </summary>
    public static MergeTestResult TestMerge(BSplineTrack measuredTrack,
      BSplineTrack designTrack)
    {
      if (measuredTrack == null)
      {
        throw new ArgumentNullException("measuredTrack");
      }
      if (designTrack == null)
      {
        throw new ArgumentNullException("designTrack");
      }

      ILocalTrackInfo sharedStart, sharedEnd;
      Direction sharedDirection;

      if (!designTrack.TryGetSharedLocalRange(measuredTrack, true,
        out sharedStart, out sharedEnd, out sharedDirection))
      {
        return MergeTestResult.Failed;
      }
      if ((sharedEnd.LocalStation - sharedStart.LocalStation) 
        < MinSharedRange)
      {
        return MergeTestResult.Failed;
      }

      // test if the measured track is really close to the design
      var maxdist = Math.Max(CalculateMaxDqDh(measuredTrack, sharedStart),
        CalculateMaxDqDh(measuredTrack, sharedEnd));
      if (maxdist > MaxDistanceTolerance)
      {
        return MergeTestResult.MeasuredTrackTooFarAway;
      }

      // The two tracks do not need to have a common extent, even if one of
      // them intersects with the other track. In case of a partial match we
      // will cut off an almost invisible portion of the measured track.
      return (sharedStart.LocalStation.Equals(designTrack.LocalBeginStation)
          || sharedEnd.LocalStation.Equals(designTrack.LocalEndStation)
          ? MergeTestResult.ValidPartial
          : MergeTestResult.Valid);
    }

    /// <summary>
    /// Projects the given design point onto the surveyed track and returns the larger absolute
    /// value of the lateral and height offsets; offsets of -0.3 sideways and 0.1 in height give
    /// 0.3.
    /// </summary>
    private static double CalculateMaxDqDh(BSplineTrack measuredTrack,
      ILocalTrackInfo design)
    {
      var offset = measuredTrack.LocalTrackProjection
        .Project(design.TrackCenter, true)
        .MeasureOffsetToCenter(true, true);
      double dq = Math.Abs(offset.Lateral);
      double dh = Math.Abs(offset.Height);
      return Math.Max(dq, dh);
    }

    /// <summary>
    /// The surveyed track must carry no metadata, and the design track must be imported from design
    /// and carry metadata. After these checks TestMerge runs, and a result of Failed or
    /// MeasuredTrackTooFarAway ends construction with ArgumentOutOfRangeException.
    /// </summary>
    internal MeasuredTrackWithDesignMetadataFactory(BSplineTrack measuredTrack, 
      BSplineTrack designTrack, bool useDesignChainage)
    {
      if (measuredTrack == null)
      {
        throw new ArgumentNullException("measuredTrack");
      }
      if (designTrack == null)
      {
        throw new ArgumentNullException("designTrack");
      }

      _measuredTrack = measuredTrack;
      _designTrack = designTrack;
      _useDesignChainage = useDesignChainage;

      if (measuredTrack.Metadata.HasMetadata)
      {
        throw new InvalidOperationException("the measured track already "
          + "contains metadata");
      }
      if (designTrack.TrackSource != BSplineTrackSource.ImportedFromDesign
        || !designTrack.Metadata.HasMetadata)
      {
        throw new InvalidOperationException("Can only merge metadata from a design track,"
          + string.Format(" but type={0} HasMetadata={1}", designTrack.TrackSource, designTrack.Metadata.HasMetadata));
      }

      // Here the measured track and the design track may cover different
      // chainage intervals but we require that all with respect to both
      // extents.
      var status = TestMerge(measuredTrack, designTrack);
      switch (status)
      {
        case MergeTestResult.Valid:
        case MergeTestResult.ValidPartial:
          // Construction is possible
          break;
        case MergeTestResult.Failed:
        case MergeTestResult.MeasuredTrackTooFarAway:
          throw new ArgumentOutOfRangeException();
        default:
          throw new NotSupportedException(status.ToString());
      }
    }

    /// <summary>
    /// Reports 0, 50 and 100 through the callback and returns null as soon as the callback answers
    /// true.
    /// </summary>
    public BSplineTrack CreateTrack(Func<int, bool> progressCallback)
    {
      if (progressCallback(0))
      {
        return null;
      }

      var chainageOnMeasured = BuildLocalChainageInterpolator();
      if (progressCallback(50))
      {
        return null;
      }

      Func<double, double> mtos = chainageOnMeasured.EvaluateSingle;
      // transfer old values to a new metadata instance with shifted chainage
      var md = new TrackMetadata(_designTrack.Metadata, mtos);
      if (progressCallback(100))
      {
        return null;
      }

      // The size of shared range is just the extent of horizontal design here.
      var sharedBegin = md.HorizontalElements.Min(s => s.LocalStartChainage);
      var sharedEnd = md.HorizontalElements.Max(s => s.LocalEndChainage);
      var measured = _measuredTrack.LocalTrack;

      // Cutting happens only when the surveyed track starts before or ends after the horizontal
      // design span; a track lying wholly inside that span is kept as it is.
      if (measured.LocalBeginStation < sharedBegin
        || measured.LocalEndStation > sharedEnd)
      {
        // Cut the measured track to the range of the design metadata.
        measured = _measuredTrack.LocalTrack.CutLocalBSplineTrack(sharedBegin,
          sharedEnd);
      }

      // return a track with the calced metadata
      ChainageLine chainage = (_useDesignChainage
        ? _designTrack.ChainageLine : _measuredTrack.ChainageLine);
      return new BSplineTrack(measured, chainage, md);
    }

    /// <summary>
    /// Walks the surveyed track from its begin station to its end station in StepSize steps and
    /// projects each sampled centre onto the design track. It keeps only the valid projections, as
    /// pairs of design station (x) and surveyed station (y). The resulting interpolation therefore
    /// turns a design station into the surveyed station at the same place.
    /// </summary>
    private LinearInterpolation BuildLocalChainageInterpolator()
    {
      var measured = _measuredTrack.LocalTrack;
      var projection = _designTrack.LocalTrackProjection;
      double beginStation = _measuredTrack.LocalBeginStation;
      double endStation = _measuredTrack.LocalEndStation;

      // Reserves room for one sample per step plus the two extrapolated end points: begin 100 and
      // end 103.5 give ceiling(3.5) + 2 = 6, matching the samples at 100, 101, 102 and 103 and the
      // two added ends.
      int capacity = (int)Math.Ceiling((endStation - beginStation) / StepSize)
        + 2;

      var xValues = new List<double>(capacity);
      var yValues = new List<double>(capacity);

      for (double station = beginStation; station <= endStation;
        station += StepSize)
      {
        var measuredCenter = measured.EvaluateAtLocalStation(station);
        var designResult = projection.Project(measuredCenter.TrackCenter, true);
        if (designResult.IsValid())
        {
          xValues.Add(designResult.LocalStation);
          yValues.Add(measuredCenter.LocalStation);
        }
      }

      // mock start and end points by extrapolating the slope
      xValues.Insert(0, xValues[0] - StepSize);
      yValues.Insert(0, yValues[0] - StepSize);

      // As at the start, x and y both move by StepSize, so each extension keeps a slope of one; a
      // last pair (353.7, 203) gains (354.7, 204).
      xValues.Add(xValues[xValues.Count - 1] + StepSize);
      yValues.Add(yValues[yValues.Count - 1] + StepSize);

      return new LinearInterpolation(xValues.ToArray(), yValues.ToArray());
    }

    #region Obsolete members

    /// <summary>
    /// Forwards each progress value to ProgressChanged and always returns false from the callback,
    /// so the run is never cut short from this overload.
    /// </summary>
    [Obsolete("use CreateTrack(Func<int, bool> progressCallback) instead")]
    public BSplineTrack CreateTrack(ref bool cancellationRequested)
    {
      Func<int, bool> progressCallback = progress =>
      {
        ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(progress));
        return false;
      };
      return CreateTrack(progressCallback);
    }
    [Obsolete("use CreateTrack(Func<int, bool> progressCallback) instead")]
    public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
    #endregion
  }
}
