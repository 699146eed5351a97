/*
 * Combines a local spline track, which has its own local stationing, with a chainage line that
 * carries the global stations, so every track point can be given as a parametric location, a local
 * station, an internal station and a global station. The constructor first syncs the metadata into
 * both parts. It then calls UpdateBeginEndChainage, which pulls each track end inward until it
 * projects validly onto the chainage line and sorts the internal begin and end stations. If the
 * chainage runs against the track, the track is reversed. Evaluation by station refines a
 * projection with ComputeDeltaChainageFromOrthoProjection. LocalTrackProjection must be rebuilt
 * whenever the local track is reversed. ToBytes and FromBytes write and read a tag and version,
 * then the local track, the chainage line and the metadata, in that order.
 */
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Serialization;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Track.Metadata;
using Brimeto.Rw.Core.Track.Metadata.Generic.AlignmentFiles;
using Brimeto.Rw.Core.Track.Metadata.Generic.Annotations;
using Brimeto.Rw.Core.Track.Metadata.Generic.ExtensionV1;
using Brimeto.Rw.Core.Track.Metadata.Generic.HeightOffset;
using Brimeto.Rw.Core.Track.Metadata.Generic.ParallelOffset;
using Brimeto.Rw.Core.Track.Metadata.Generic.TrackSpeed;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.Core.Track.Projections;
using Brimeto.Rw.Core.Track.TrackInfo;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Brimeto.Rw.Core.Track
{
  /// <summary>
  /// Equality compares only the local track and the chainage line, so two tracks that differ only
  /// in metadata are equal.
  /// </summary>
  public class BSplineTrack : IEquatable<BSplineTrack>
  {
    public BSplineTrack(LocalBSplineTrack localTrack, ChainageLine chainageLine)
      : this(localTrack, chainageLine, TrackMetadata.Empty) { }

    /// <summary>
    /// A null track or chainage line throws, and a null metadata argument becomes
    /// TrackMetadata.Empty. Metadata is synced into both parts before the ends are computed.
    /// </summary>
    public BSplineTrack(LocalBSplineTrack localTrack, ChainageLine chainageLine, TrackMetadata metadata)
    {
      if (localTrack == null || chainageLine == null) throw new ArgumentNullException();

      LocalTrack = localTrack;
      ChainageLine = chainageLine;
      Metadata = metadata ?? TrackMetadata.Empty;
      ChainageLine.SynchronizeMetadata(Metadata);
      LocalTrack.SynchronizeMetadata(Metadata);

      var dir = UpdateBeginEndChainage();
      // Descending means the track's local begin projected to a higher internal station than its
      // local end. Tracks with custom chainage keep their direction.
      if (dir == Direction.Descending && localTrack.Source != BSplineTrackSource.CustomChainage)
      {
        // Reverse the local track so that it runs parallel with the chainage line.
        LocalTrack = localTrack.Copy();
        LocalTrack.Reverse();
        var min = LocalTrack.LocalBeginStation;
        var max = LocalTrack.LocalEndStation;
        // Interval items are mirrored about the local range: with min 0 and max 100, an item at 30
        // moves to 0 + (100 - 30) = 70.
        Metadata = new TrackMetadata(Metadata, s => min + (max - s)); // interval items are now reversed
        // Computed again because the reversed track's ends now project onto the opposite ends of
        // the chainage line.
        UpdateBeginEndChainage();
      }

      // Built last, on the final and possibly reversed LocalTrack, so projections match the
      // track's current orientation.
      LocalTrackProjection = new LocalTrackProjection(LocalTrack);
    }

    public LocalBSplineTrack LocalTrack { get; }
    public ChainageLine ChainageLine { get; }
    public LocalTrackProjection LocalTrackProjection { get; private set; }
    public double BaseCant => LocalTrack.BaseCant;
    public double ReferenceGauge => LocalTrack.ReferenceGauge;
    public BSplineTrackSource TrackSource => LocalTrack.Source;
    /// <summary>
    /// Set only by UpdateBeginEndChainage. The local begin and end may lie inside the local track's
    /// full range when its ends reach past the chainage line. After each update the internal begin
    /// is never greater than the internal end.
    /// </summary>
    public Station BeginStation { get; private set; }
    public Station EndStation { get; private set; }
    public double InternalBeginStation { get; private set; }
    public double InternalEndStation { get; private set; }
    public double LocalBeginStation { get; private set; }
    public double LocalEndStation { get; private set; }
    public TrackMetadata Metadata { get; }
    /// <summary>
    /// Built afresh on each read by scanning the metadata collections, so the cost grows with the
    /// number of metadata items.
    /// </summary>
    public BSplineTrackFeatures Features
    {
      get
      {
        var ret = BSplineTrackFeatures.None;
        if (ChainageLine.HasStationEquations) ret |= BSplineTrackFeatures.StationEquations;
        if (Metadata.PrecamberElements.Any()) ret |= BSplineTrackFeatures.Precamber;
        if (Metadata.GaugeExtensionElements.Any()) ret |= BSplineTrackFeatures.GaugeExtension;
        if (Metadata.IntervalItems.OfType<PantographHeightElement>().Any()) ret |= BSplineTrackFeatures.PantographHeights;
        if (Metadata.GenericItems.OfType<AlignmentFilesMetadata>().Any()) ret |= BSplineTrackFeatures.AlignmentFiles;
        if (Metadata.GenericItems.OfType<TrackHeightOffsetMetadata>().Any()) ret |= BSplineTrackFeatures.TrackHeightOffsets;
        if (Metadata.GenericItems.OfType<ParallelOffsetTrackMetadata>().Any()) ret |= BSplineTrackFeatures.ParallelOffset;
        if (Metadata.GenericItems.OfType<TrackSpeedMetadata>().Any()) ret |= BSplineTrackFeatures.TrackSpeed;
        if (Metadata.GenericItems.OfType<TrackAnnotationMetadata>().Any()) ret |= BSplineTrackFeatures.Annotations;
        if (Metadata.GenericItems.OfType<BSplineTrackExtensionDataV1>().Any()) ret |= BSplineTrackFeatures.ExtensionDataV1;
        return ret;
      }
    }

    /// <summary>
    /// Uses no extrapolation on the chainage side, so the track center must project within the
    /// chainage line.
    /// </summary>
    public ITrackInfo EvaluateAtParametric(double t)
    {
      ILocalTrackInfo localInfo = LocalTrack.EvaluateAtParametric(t);
      double internalStation;
      Station globalStation = ChainageLine.ProjectToChainage(localInfo.TrackCenter, false, out internalStation);
      return new TrackInfoBase(internalStation, globalStation, localInfo);
    }

    public ITrackInfo EvaluateAtInternalStation(double internalStation)
    {
      // Be tolerant if user supplies station past ends due to rounding errors
      internalStation = Station.ApplyTolerance(internalStation, InternalBeginStation, InternalEndStation);
      // The internal station is turned into a global station and evaluated through
      // EvaluateAtGlobalStation, which still throws when the station is outside the track's range.
      Station globalStation = ChainageLine.ConvertInternalToGlobalStation(internalStation, false); // no extrapolation
      return EvaluateAtGlobalStation(globalStation);
    }

    /// <summary>
    /// Finds the track point whose plan position lies on the chainage line's normal at the given
    /// station. It starts from a projection onto the track and then steps along the track by the
    /// signed offset until that offset falls below the projection precision.
    /// </summary>
    public ITrackInfo EvaluateAtGlobalStation(Station globalStation)
    {
      if (!Contains(globalStation)) throw new ArgumentOutOfRangeException(nameof(globalStation));

      var chainageLinePosition = ChainageLine.EvaluateChainageLine(globalStation, out Vector3D chainageLineTangent);
      // Rotates the chainage tangent 90 degrees counterclockwise in plan: a tangent of (1,0) gives
      // a normal of (0,1).
      var chainageLineOrthoLine = new Vector2D(-chainageLineTangent.Y, chainageLineTangent.X);

      var info = LocalTrackProjection.Project(chainageLinePosition, perpendicularToGradient: false);

      var localStation = info.LocalStation;
      var trackCenter = info.TrackCenter;
      var trackTangent = info.DirectionForward;
      var distanceTolerance = LocalTrackProjection.ProjectionPrecision;
      // This is the signed distance, measured along the chainage tangent, between the track point
      // and the normal line. It is used directly as the next local station step.
      var trackCenterDistance = ComputeDeltaChainageFromOrthoProjection(chainageLinePosition, chainageLineOrthoLine, trackCenter, trackTangent);
      ILocalTrackInfo projectionResult = null;
      while (Math.Abs(trackCenterDistance) > distanceTolerance)
      {
        localStation += trackCenterDistance;
        // When a step leaves the track, the result is the nearest track end. It is evaluated by
        // local station and projected again to chainage, so its global station differs from the
        // one requested.
        if (localStation < LocalTrack.LocalBeginStation) return EvaluateAtLocalStation(LocalTrack.LocalBeginStation);
        if (localStation > LocalTrack.LocalEndStation) return EvaluateAtLocalStation(LocalTrack.LocalEndStation);

        projectionResult = LocalTrack.EvaluateAtLocalStation(localStation);
        trackCenter = projectionResult.TrackCenter;
        trackTangent = projectionResult.DirectionForward;
        var nextTrackCenterDistance = ComputeDeltaChainageFromOrthoProjection(chainageLinePosition, chainageLineOrthoLine, trackCenter, trackTangent);
        // When a step fails to shrink the offset, the loop stops. projectionResult then holds the
        // evaluation from that last step.
        if (Math.Abs(nextTrackCenterDistance) >= Math.Abs(trackCenterDistance)) break; // fix infinite loop on curve inflections
        trackCenterDistance = nextTrackCenterDistance;
      }

      double internalStation = ChainageLine.ConvertGlobalToInternalStation(globalStation, false);
      // If the first guess was already within tolerance, the loop never ran, and the initial
      // projection result is returned.
      return new TrackInfoBase(internalStation, globalStation, projectionResult ?? info);
    }

    public ITrackInfo EvaluateAtLocalStation(double localStation)
    {
      ILocalTrackInfo localInfo = LocalTrack.EvaluateAtLocalStation(localStation);
      double internalStation;
      Station globalStation = ChainageLine.ProjectToChainage(localInfo.TrackCenter, out internalStation);
      return new TrackInfoBase(internalStation, globalStation, localInfo);
    }

    /// <summary>
    /// The range check uses the clipped local begin and end stations, not the local track's full
    /// range. That lets out-of-range stations return early, before any evaluation.
    /// </summary>
    public bool TryEvaluateAtLocalStation(double localStation, out ITrackInfo result)
    {
      // Ensure invoking this member is fast.
      if (localStation < LocalBeginStation || localStation > LocalEndStation)
      {
        result = null;
        return false;
      }

      ILocalTrackInfo localInfo = LocalTrack.EvaluateAtLocalStation(localStation);
      Station globalStation;
      double internalStation;
      // A track point that has no valid projection onto the chainage line gives false rather than
      // an exception.
      if (!ChainageLine.TryProjectToChainage(localInfo.TrackCenter, out globalStation, out internalStation))
      {
        result = null;
        return false;
      }

      result = new TrackInfoBase(internalStation, globalStation, localInfo);
      return true;
    }

    public bool TryEvaluateAtInternalStation(double internalStation, out ITrackInfo result)
    {
      // This will introduce a little overhead, because the begin and end station are re-fetched
      // through this InternalBeginStation property.
      // Be tolerant if user supplies station past ends due to rounding errors
      double tmpInternalBeginStation = InternalBeginStation;
      double tmpInternalEndStation = InternalEndStation;
      // Values just past an end snap onto it first. Only stations still outside the range after
      // that return false.
      internalStation = Station.ApplyTolerance(internalStation, tmpInternalBeginStation, tmpInternalEndStation);
      if (internalStation < tmpInternalBeginStation || tmpInternalEndStation < internalStation)
      {
        result = null;
        return false;
      }

      result = EvaluateAtInternalStation(internalStation);
      return true;
    }

    /// <summary>
    /// Returns false instead of throwing for stations outside the track, then runs the full
    /// evaluation and refinement.
    /// </summary>
    public bool TryEvaluateAtGlobalStation(Station globalStation, out ITrackInfo result)
    {
      // This will introduce a bit overhead, because Contains() internally something similar.
      if (!Contains(globalStation))
      {
        result = null;
        return false;
      }

      result = EvaluateAtGlobalStation(globalStation);
      return true;
    }

    public ITrackInfo ExtrapolateAtParametric(double t)
    {
      ILocalTrackInfo localInfo = LocalTrack.ExtrapolateAtParametric(t);
      double internalStation;
      // Both the track and the chainage projection are allowed to extrapolate past their ends.
      Station globalStation = ChainageLine.ProjectToChainage(localInfo.TrackCenter, true, out internalStation);
      return new TrackInfoBase(internalStation, globalStation, localInfo);
    }

    public ITrackInfo ExtrapolateAtLocalStation(double localStation)
    {
      // The local station is converted to a parametric location and evaluated by extrapolation, so
      // stations beyond the ends are accepted.
      double parametric = LocalTrack.LocalChainage2Parametric(localStation);
      return ExtrapolateAtParametric(parametric);
    }

    public ITrackInfo ExtrapolateAtInternalStation(double internalStation)
    {
      Station globalStation = ChainageLine.ConvertInternalToGlobalStation(internalStation, true); // extrapolation
      return ExtrapolateAtGlobalStation(globalStation);
    }

    /// <summary>
    /// Uses the same refinement as EvaluateAtGlobalStation. Here steps are not clamped to the track
    /// ends, and the loop stops when the offset falls below the precision or fails to shrink.
    /// </summary>
    public ITrackInfo ExtrapolateAtGlobalStation(Station globalStation)
    {
      var chainageLinePosition = ChainageLine.ExtrapolateChainageLine(globalStation, out Vector3D chainageLineTangent);
      var chainageLineOrthoLine = new Vector2D(-chainageLineTangent.Y, chainageLineTangent.X);

      var projectionResult = LocalTrackProjection.ProjectAndExtrapolate(chainageLinePosition, perpendicularToGradient: false);

      var localStation = projectionResult.LocalStation;
      var trackCenter = projectionResult.TrackCenter;
      var trackTangent = projectionResult.DirectionForward;
      var distanceTolerance = LocalTrackProjection.ProjectionPrecision;
      var trackCenterDistance = ComputeDeltaChainageFromOrthoProjection(chainageLinePosition, chainageLineOrthoLine, trackCenter, trackTangent);
      ILocalTrackInfo extrapolatedInfo = null;
      while (Math.Abs(trackCenterDistance) > distanceTolerance)
      {
        localStation += trackCenterDistance;
        var parametric = LocalTrack.LocalChainage2Parametric(localStation);
        extrapolatedInfo = LocalTrack.ExtrapolateAtParametric(parametric);
        trackCenter = extrapolatedInfo.TrackCenter;
        trackTangent = extrapolatedInfo.DirectionForward;
        var nextTrackCenterDistance = ComputeDeltaChainageFromOrthoProjection(chainageLinePosition, chainageLineOrthoLine, trackCenter, trackTangent);
        if (Math.Abs(nextTrackCenterDistance) >= Math.Abs(trackCenterDistance)) break;
        trackCenterDistance = nextTrackCenterDistance;
      }

      double internalStation = ChainageLine.ConvertGlobalToInternalStation(globalStation, true); // extrapolation
      return new TrackInfoBase(internalStation, globalStation, extrapolatedInfo ?? projectionResult);
    }

    /// <summary>
    /// The indirect path projects the point onto the track and then maps the track center to
    /// chainage. The direct path projects the point onto the chainage line and then evaluates the
    /// track at that global station. Both paths throw on an invalid projection.
    /// </summary>
    public ITrackProjectionResult Project(bool indirectCalculation, Point3D point, bool perpendicularToGradient)
    {
      ILocalTrackProjectionResult localTi;
      Station globalStation;
      double internalStation;
      if (indirectCalculation)
      {
        localTi = LocalTrackProjection.Project(point, perpendicularToGradient);
        localTi.ThrowIfInvalid();
        globalStation = ChainageLine.ProjectToChainage(localTi.TrackCenter, out internalStation);
      }
      else
      {
        var projectionResult = ChainageLine.Projection.Project(point);
        if (!projectionResult.IsValid()) throw new Exceptions.ProjectionToChainageLineNotPerpendicularException(projectionResult);
        globalStation = ChainageLine.ConvertToGlobalStation(projectionResult, false, out internalStation);
        var local = EvaluateAtGlobalStation(globalStation);
        // The direct result pairs the chainage line projection with the track data found at its
        // station.
        localTi = new LocalTrackProjectionResult(projectionResult, local);
      }

      return new TrackProjectionResult(localTi, indirectCalculation, internalStation, globalStation);
    }

    /// <summary>
    /// Follows the same two paths as Project. Each failure returns false with a null result instead
    /// of throwing.
    /// </summary>
    public bool TryProject(bool indirectCalculation, Point3D point, bool perpendicularToGradient, out ITrackProjectionResult result)
    {
      ILocalTrackProjectionResult localTi;
      Station globalStation;
      double internalStation;
      if (indirectCalculation)
      {
        localTi = LocalTrackProjection.Project(point, perpendicularToGradient);
        if (!localTi.IsValid() || !ChainageLine.TryProjectToChainage(localTi.TrackCenter, out globalStation, out internalStation))
        {
          result = null;
          return false;
        }
      }
      else
      {
        var projectionResult = ChainageLine.Projection.Project(point);
        if (!projectionResult.IsValid())
        {
          result = null;
          return false;
        }
        globalStation = ChainageLine.ConvertToGlobalStation(projectionResult, false, out internalStation);
        ITrackInfo local;
        if (!TryEvaluateAtGlobalStation(globalStation, out local))
        {
          result = null;
          return false;
        }
        localTi = new LocalTrackProjectionResult(projectionResult, local);
      }

      result = new TrackProjectionResult(localTi, indirectCalculation, internalStation, globalStation);
      return true;
    }

    public bool TryProjectAndExtrapolate(bool indirectCalculation, Point3D point, bool perpendicularToGradient, double maxExtrapolationLength, out ITrackProjectionResult result)
    {
      // The extrapolation length must be between 0 and 10 inclusive.
      if (maxExtrapolationLength < 0 || maxExtrapolationLength > 10) throw new ArgumentOutOfRangeException();

      ILocalTrackProjectionResult localTi;
      Station globalStation;
      double internalStation;
      if (indirectCalculation)
      {
        localTi = LocalTrackProjection.ProjectAndExtrapolate(point, perpendicularToGradient);
        if (!localTi.IsValid() || !ChainageLine.TryProjectToChainage(localTi.TrackCenter, true, out globalStation, out internalStation))
        {
          result = null;
          return false;
        }
      }
      else
      {
        var projectionResult = ChainageLine.Projection.Project(point, true);
        if (!projectionResult.IsValid())
        {
          result = null;
          return false;
        }
        // Check extrapolation distance is not too far.
        internalStation = ChainageLine.Parametric2Internal(projectionResult.ParametricSplineLocation);
        // Example: with a chainage internal begin of 0, a projected internal station of -12 and a
        // maximum of 10, 0 - (-12) = 12 exceeds the limit, so the method returns false.
        if (ChainageLine.InternalBeginStation - internalStation > maxExtrapolationLength || internalStation - ChainageLine.InternalEndStation > maxExtrapolationLength)
        {
          result = null;
          return false;
        }

        globalStation = ChainageLine.ConvertToGlobalStation(projectionResult, true, out internalStation);
        ITrackInfo local = ExtrapolateAtGlobalStation(globalStation);
        localTi = new LocalTrackProjectionResult(projectionResult, local);
      }

      result = new TrackProjectionResult(localTi, indirectCalculation, internalStation, globalStation);
      // result is assigned even when false is returned. The return value reports whether the local
      // station lies within maxExtrapolationLength of both local track ends.
      return LocalTrack.LocalBeginStation - localTi.LocalStation <= maxExtrapolationLength && localTi.LocalStation - LocalTrack.LocalEndStation <= maxExtrapolationLength;
    }

    public bool TryIntersect(Plane3D plane, RailReferencePoint referencePoint, out ITrackInfo trackInfo)
    {
      ILocalTrackInfo localInfo;
      // The reference point chooses which rail point of each evaluated track info must lie on the
      // plane.
      if (!TryIntersect(plane, ti => referencePoint.Select(ti), out localInfo))
      {
        trackInfo = null;
        return false;
      }

      // The track center is guaranteed to be close to the plane.
      Station globalStation;
      double internalStation;
      // A track center that cannot be mapped to chainage makes the whole intersection fail.
      if (!ChainageLine.TryProjectToChainage(localInfo.TrackCenter, out globalStation, out internalStation))
      {
        trackInfo = null;
        return false;
      }

      trackInfo = new TrackInfoBase(internalStation, globalStation, localInfo);
      return true;
    }

    /// <summary>
    /// Uses Newton-style steps: the signed plane distance of the selected point is subtracted from
    /// the local station, on the assumption that the point moves about one unit along the normal
    /// per unit of station. On false, localInfo still holds the last evaluation.
    /// </summary>
    public bool TryIntersect(Plane3D plane, Func<ILocalTrackInfo, Point3D> selector, out ILocalTrackInfo localInfo, double maxExtrapolationLength = 0)
    {
      if (plane == null) throw new ArgumentNullException();
      if (double.IsNaN(maxExtrapolationLength) || maxExtrapolationLength < 0 || maxExtrapolationLength > 10) throw new ArgumentOutOfRangeException(nameof(maxExtrapolationLength));

      // prime the pump
      localInfo = LocalTrackProjection.Project(plane.Point, perpendicularToGradient: true);

      // Makes the normal point forward along the track, so a positive distance means the point is
      // past the plane. Example: a distance of 2 moves the station back by 2.
      if (Vector3D.DotProductNormalized(plane.NormalVector, localInfo.DirectionForward) < 0) plane = new Plane3D(plane.Point, -plane.NormalVector);

      // iterate
      var localStation = localInfo.LocalStation;
      var rp = selector(localInfo);
      var dist = plane.SignedDistance(rp);
      var tolerance = LocalTrackProjection.ProjectionPrecision;
      // The search window is the local track range widened by maxExtrapolationLength at each end,
      // so a zero value keeps the search on the track.
      var localStationBegin = (LocalTrack.LocalBeginStation - maxExtrapolationLength);
      var localStationEnd = (LocalTrack.LocalEndStation + maxExtrapolationLength);
      int count = 0;
      while (Math.Abs(dist) > tolerance)
      {
        localStation = localInfo.LocalStation - dist;
        if (localStation < localStationBegin || localStation > localStationEnd) return false;
        // Gives up after 100 refinement steps so that an intersection which does not converge
        // cannot loop forever.
        if (count++ >= 100) return false;
        var parametric = LocalTrack.LocalChainage2Parametric(localStation);
        // Extrapolation is used so that stations in the widened window beyond the ends can be
        // evaluated.
        localInfo = LocalTrack.ExtrapolateAtParametric(parametric);
        rp = selector(localInfo);
        dist = plane.SignedDistance(rp);
      }
      return true;
    }

    /// <summary>
    /// A station must lie on the chainage line and within the track's internal begin and end
    /// stations, with end tolerance applied.
    /// </summary>
    public bool Contains(Station globalStation)
    {
      if (!ChainageLine.Contains(globalStation)) return false;

      // Be tolerant if user supplies station past ends due to rounding errors
      double internalStation = ChainageLine.ConvertGlobalToInternalStation(globalStation, false);
      double tmpInternalBeginStation = InternalBeginStation;
      double tmpInternalEndStation = InternalEndStation;
      internalStation = Station.ApplyTolerance(internalStation, tmpInternalBeginStation, tmpInternalEndStation);

      return (tmpInternalBeginStation <= internalStation) && (internalStation <= tmpInternalEndStation);
    }

    /// <summary>
    /// Yields the state at the track begin first. After that it yields a track info only where the
    /// height or position reference rail differs from the last yielded one. Changes whose track
    /// center cannot be mapped to chainage are skipped and do not update the previous state.
    /// </summary>
    public IEnumerable<ITrackInfo> EnumerateReferenceRailChanges()
    {
      var prev = EvaluateAtLocalStation(LocalBeginStation);
      yield return prev;

      var t0 = prev.ParametricSplineLocation;
      foreach (var w in LocalTrack.EnumerateLocalReferenceRailChanges().Where(w => w.ParametricLocation > t0))
      {
        if (w.HeightReferenceRail == prev.HeightReferenceRail && w.PositionReferenceRail == prev.PositionReferenceRail) continue;

        var localInfo = LocalTrack.EvaluateAtParametric(w.ParametricLocation);
        Station globalStation;
        double chainageStation;
        if (ChainageLine.TryProjectToChainage(localInfo.TrackCenter, out globalStation, out chainageStation))
        {
          prev = new TrackInfoBase(chainageStation, globalStation, localInfo);
          yield return prev;
        }
      }
    }

    /// <summary>
    /// Custom chainage tracks throw. The known point is first moved onto the track center so that
    /// the station is anchored on the track.
    /// </summary>
    public void SetCustomStation(Point3D knownPoint, Station knownStation, bool perpendicularToGradient)
    {
      if (TrackSource == BSplineTrackSource.CustomChainage) throw new InvalidOperationException(TrackSource.ToString());

      var trackCenter = LocalTrackProjection.Project(knownPoint, perpendicularToGradient).TrackCenter;
      ChainageLine.SetCustomStation(trackCenter, knownStation, false);
      // The chainage line's stations have changed, so the clipped ends and the begin and end
      // stations must be computed again.
      UpdateBeginEndChainage();
    }

    /// <summary>
    /// Reverses this track in place, along with its metadata. The projection has to be rebuilt
    /// before the known point is projected, because the old one was built for the previous
    /// orientation.
    /// </summary>
    public void SetCustomStationAndReverseDirection(Point3D knownPoint, Station knownStation, bool perpendicularToGradient)
    {
      if (TrackSource == BSplineTrackSource.CustomChainage) throw new InvalidOperationException(TrackSource.ToString());

      LocalTrack.Reverse();
      Metadata.Reverse(LocalTrack.LocalBeginStation, LocalTrack.LocalEndStation);
      LocalTrackProjection = new LocalTrackProjection(LocalTrack);
      var trackCenter = LocalTrackProjection.Project(knownPoint, perpendicularToGradient).TrackCenter;
      // The true flag is passed so that the chainage runs along the reversed direction.
      ChainageLine.SetCustomStation(trackCenter, knownStation, true);
      UpdateBeginEndChainage();
    }

    /// <summary>
    /// The copy goes through the two-argument constructor, so it gets empty metadata and its ends
    /// and direction are worked out again.
    /// </summary>
    public BSplineTrack GetReversedCopy()
    {
      if (TrackSource == BSplineTrackSource.CustomChainage) throw new InvalidOperationException(TrackSource.ToString());

      var localRev = LocalTrack.GetReversedCopy();
      var chainageRev = ChainageLine.GetReversedCopy();
      return new BSplineTrack(localRev, chainageRev);
    }

    #region IEquatable

    public virtual bool Equals(BSplineTrack other)
    {
      return other != null && LocalTrack.Equals(other.LocalTrack) && ChainageLine.Equals(other.ChainageLine);
    }

    #endregion

    #region Object overrides

    public override string ToString()
    {
      return LocalTrack.ToString();
    }

    #endregion

    /// <summary>
    /// Walks each local end inward until its track center projects validly onto the chainage line,
    /// then stores the local, internal and global begin and end stations. When the internal
    /// stations come out reversed, the begin and end values are swapped and Descending is returned.
    /// </summary>
    private Direction UpdateBeginEndChainage()
    {
      var chainageLineProj = ChainageLine.Projection;

      var beginStationId = LocalTrack.LocalBeginStation;
      var trackStart = LocalTrack.EvaluateAtLocalStation(beginStationId).TrackCenter;
      var res = chainageLineProj.Project(trackStart);
      while (!res.IsValid()) // track extends too far out for this chainageline
      {
        // The angle error is the projection tangent angle minus 90 degrees. A larger distance or
        // angle gives a larger inward step.
        beginStationId += DeltaChainage(res.Distance, res.ProjectionTangentAngle - Math.PI / 2);
        // Throws when the walk has passed the other end of the track without finding a valid
        // projection.
        ValidateDeltaChainage(LocalTrack, beginStationId, chainageLineProj);
        trackStart = LocalTrack.EvaluateAtLocalStation(beginStationId).TrackCenter;
        res = chainageLineProj.Project(trackStart);
      }
      LocalBeginStation = beginStationId;
      double internalBeginStation;
      BeginStation = ChainageLine.ConvertToGlobalStation(res, false, out internalBeginStation);
      InternalBeginStation = internalBeginStation;


      var endStationId = LocalTrack.LocalEndStation;
      var trackEnd = LocalTrack.EvaluateAtLocalStation(endStationId).TrackCenter;
      res = chainageLineProj.Project(trackEnd);
      while (!res.IsValid()) // track extends too far out for this chainageline
      {
        // The end moves backward, so the angle error is taken with the opposite sign from the one
        // used for the begin.
        endStationId -= DeltaChainage(res.Distance, Math.PI / 2 - res.ProjectionTangentAngle);
        ValidateDeltaChainage(LocalTrack, endStationId, chainageLineProj);
        trackEnd = LocalTrack.EvaluateAtLocalStation(endStationId).TrackCenter;
        res = chainageLineProj.Project(trackEnd);
      }
      LocalEndStation = endStationId;
      double internalEndStation;
      EndStation = ChainageLine.ConvertToGlobalStation(res, false, out internalEndStation);
      InternalEndStation = internalEndStation;

      // A strict comparison, so equal internal stations take the swap branch and report
      // Descending.
      if (InternalBeginStation < InternalEndStation) return Direction.Ascending;

      var t = EndStation;
      EndStation = BeginStation;
      BeginStation = t;

      var d = InternalEndStation;
      InternalEndStation = InternalBeginStation;
      InternalBeginStation = d;
      return Direction.Descending;
    }

    /// <summary>
    /// The step is the chord of a circle of radius d spanning the angle error: sqrt(2d^2(1 - cos
    /// a)). Example: d = 10 and a = 60 degrees give 1 - cos = 0.5, nsq = 100 and a step of 10. The
    /// step is capped at d and never falls below 0.01, so each step makes progress even when a = 0.
    /// </summary>
    private static double DeltaChainage(double projectionDistance, double angleError)
    {
      var nsq = 2 * projectionDistance * projectionDistance * (1 - Math.Cos(angleError));
      return Math.Max(Math.Min(projectionDistance, Math.Sqrt(nsq)), 0.01); // no less that 1 cm
    }

    /// <summary>
    /// Returns quietly while the station is inside the track. Otherwise it projects both track ends
    /// and reports the one nearer the chainage line, with its distance and tangent angle, in the
    /// exception.
    /// </summary>
    private static void ValidateDeltaChainage(LocalBSplineTrack track, double localStation, BSplineProjection track2ChainageProjector)
    {
      if (track.LocalBeginStation <= localStation && localStation <= track.LocalEndStation) return;

      var beginPoint = track.EvaluateAtLocalStation(track.LocalBeginStation).TrackCenter;
      var beginRes = track2ChainageProjector.Project(beginPoint);
      var endPoint = track.EvaluateAtLocalStation(track.LocalEndStation).TrackCenter;
      var endRes = track2ChainageProjector.Project(endPoint);

      if (beginRes.Distance < endRes.Distance) throw new Exceptions.ChainageLineOutOfRangeException(isStart: true, distance: beginRes.Distance, projectionAngleRad: beginRes.ProjectionTangentAngle);

      throw new Exceptions.ChainageLineOutOfRangeException(isStart: false, distance: endRes.Distance, projectionAngleRad: endRes.ProjectionTangentAngle);
    }

    /// <summary>
    /// Works in plan only. line - pnt runs from the track point to the chainage point. Removing its
    /// part along dir leaves the part along the chainage tangent, which holds only when dir is a
    /// unit vector. The track tangent supplies the sign. Example: chainage point (0,0), dir (0,1),
    /// track point (-3,1) and tangent (1,0) give proj (3,0), a length of 3 and a positive sign, so
    /// the result is +3.
    /// </summary>
    internal static double ComputeDeltaChainageFromOrthoProjection(Point3D pointOnChainageLine, Vector2D orthoLine, Point3D trackPoint, Vector3D trackTangent)
    {
      // project the track point onto the orthoLine
      Vector2D line = new Vector2D(pointOnChainageLine.X, pointOnChainageLine.Y);
      Vector2D dir = orthoLine;
      Vector2D pnt = new Vector2D(trackPoint.X, trackPoint.Y);
      Vector2D proj = line - pnt - Vector2D.DotProduct(line - pnt, dir) * dir;
      var absD = proj.Length();
      var prodSign = Vector2D.DotProduct(proj, new Vector2D(trackTangent.X, trackTangent.Y));
      if (prodSign > 0)
        return absD;
      if (prodSign < 0)
        return -absD;
      // A zero offset needs no sign, so the tiny length is returned instead of throwing.
      if (Math.Abs(absD) < 1e-10)
        return absD;
      // If track runs perpendicular to the ortholine, then the sign cannot be determined
      // using vector operations.  In this case an attempt to compute the chainage
      // of a point on a track that is perpendicular to a chainage line that runs
      // at 0 degrees (thus the orthline is 90 degrees) will result in a
      // divide by 0.
      throw new InvalidOperationException("track runs perpendicular to chainage line");
    }

    #region Serializers

    /// <summary>
    /// Computed once and shared by the writer and the reader, so both use the same tag.
    /// </summary>
    private static readonly byte[] SerializerTag = ByteConverter.ConvertSerializerTag("BSplineTrack");

    public static byte[] ToBytes(BSplineTrack track)
    {
      if (track == null) throw new ArgumentNullException();

      // Always use newest serializer version whenever it is possible.
      byte serializerVersion = track.Metadata.HasGenericMetadata ? (byte)3 : (byte)2;
      byte[] localTrackBytes = LocalBSplineTrack.ToBytes(track.LocalTrack);
      byte[] chainageLineBytes = ChainageLine.ToBytes(track.ChainageLine);
      byte[] metaData = TrackMetadata.ToBytes(track.Metadata, serializerVersion);

      // Room for the tag, one version byte and the three sections written one after another.
      byte[] bytes = new byte[SerializerTag.Length + 1 + localTrackBytes.Length + chainageLineBytes.Length + metaData.Length];
      int i = 0;
      i = ByteConverter.WriteSerializerTag(bytes, i, SerializerTag, serializerVersion);
      i = ByteConverter.Write(bytes, i, localTrackBytes);
      i = ByteConverter.Write(bytes, i, chainageLineBytes);
      i = ByteConverter.Write(bytes, i, metaData);
      return bytes;
    }

    /// <summary>
    /// Returns the offset just past the track, so a caller can read further items from the same
    /// buffer. Versions 1 to 3 are accepted, and version 1 carries no metadata.
    /// </summary>
    public static int FromBytes(byte[] buffer, int offset, out BSplineTrack track)
    {
      byte serializerVersion;
      offset = ByteConverter.ReadSerializerTag(buffer, offset, SerializerTag, out serializerVersion);
      if (serializerVersion < 1 || 3 < serializerVersion)
        throw new NotSupportedException("unknown BSplineTrack serializer version " + serializerVersion);

      TrackMetadata metadata;
      LocalBSplineTrack localTrack;
      offset = LocalBSplineTrack.FromBytes(buffer, offset, out localTrack);
      ChainageLine chainageLine;
      offset = ChainageLine.FromBytes(buffer, offset, out chainageLine);
      if (serializerVersion < 2)
        metadata = TrackMetadata.Empty;
      else
        offset = TrackMetadata.FromBytes(buffer, offset, serializerVersion, out metadata);
      // The constructor recomputes the ends and can reverse the track, so the loaded track can
      // differ from a raw reading of its parts.
      track = new BSplineTrack(localTrack, chainageLine, metadata);
      return offset;
    }

    #endregion

    #region Convenience Serializers

    /// <summary>
    /// Serializes the specified track to the stream. Does not close the stream.
    /// </summary>
    public static void ToStream(BSplineTrack track, Stream stream)
    {
      if (track == null || stream == null) throw new ArgumentNullException();

      var bytes = ToBytes(track);
      stream.Write(bytes, 0, bytes.Length);
    }

    /// <summary>
    /// Deserializes a track from the stream. Does not close the stream.
    /// </summary>
    public static BSplineTrack FromStream(Stream stream)
    {
      if (stream == null) throw new ArgumentNullException();

      // Stream.Length needs a seekable stream. The whole length is read from the current position,
      // so the stream is expected to be at its start.
      if (stream.Length >= int.MaxValue) throw new NotSupportedException("file too large");

      int length = (int)stream.Length;
      var bytes = new byte[length];
      int offset = 0;
      while (offset < length)
      {
        // Read can return fewer bytes than requested, so the loop continues until the buffer is
        // full. A zero return means the stream ended early.
        int read = stream.Read(bytes, offset, length - offset);
        if (read == 0) throw new InvalidOperationException("unexpected end of stream after " + offset + "/" + length + " bytes?");
        offset += read;
      }
      BSplineTrack track;
      // The returned offset is not checked against the length, so bytes after the track are
      // ignored.
      offset = FromBytes(bytes, 0, out track);
      return track;
    }

    #endregion

    public const string DefaultExtension = ".track";
    public const string DefaultFileGlob = "*" + DefaultExtension;
    /// <summary>
    /// Uses the label and pattern form, separated by a vertical bar, that file dialogs accept as a
    /// filter.
    /// </summary>
    public const string DefaultFileFilter = "GEDO Track Geometry|*" + DefaultExtension;
    private const string SerializerTagString = "BSplineTrack";
  }
}
