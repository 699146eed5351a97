/*
 * Collects the measured points of one profiler cross-section around a track position and writes
 * them as a ScanSection. Each Append turns a point into lateral and height offsets from the track
 * centre plus an internal station, and widens the station range of the profile. Extrapolated
 * points before the track begin or past the track end are mirrored into that range, so its middle
 * does not drift off the track. Save takes the clamped middle as the profile chainage, takes the
 * thickness from the range, and writes every point with its station relative to that chainage.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using JetBrains.Annotations;
using Brimeto.Rw.Core.Devices.Prisms;
using Brimeto.Rw.Core.Devices.Profilers;
using Brimeto.Rw.Core.Devices.Trolleys;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.IO.BinaryStreams.Sections
{
  /// <summary>
  /// Creates a profile cross-section of specified thickness at a given chainage and exports
  /// the result either to a file (.profile) or a binary stream.
  /// </summary>
  [PublicAPI]
  public class ProfilerSectionWriter
  {
    /// <summary>
    /// Limit in metres for accepting points before the track begin or past the track end; both
    /// Append overloads use it.
    /// </summary>
    private const double MaxExtrapolationLength = 0.25;
    /// <summary>
    /// Every exported point gets this value as its reflection, since the collected points hold no
    /// reflection of their own.
    /// </summary>
    private const ushort FakeReflection = ushort.MaxValue;

    [NotNull] private readonly List<InternalProfilerPoint> _profilerPoints;
    private readonly double _trackInternalMin;
    private readonly double _trackInternalMax;
    private double _profileInternalMin;
    private double _profileInternalMax;

    public ProfilerSectionWriter([NotNull] string analysisName, [NotNull] BSplineTrack track)
    {
      if (string.IsNullOrEmpty(analysisName))
        throw new ArgumentException("empty analysis name", nameof(analysisName));

      _profilerPoints = new List<InternalProfilerPoint>();
      // These start values are sentinels that the first Append replaces; the properties return NaN
      // while there are no points, so the sentinels are never read out.
      _profileInternalMin = double.MaxValue;
      _profileInternalMax = double.MinValue;

      AnalysisName = analysisName;
      Track = track ?? throw new ArgumentNullException(nameof(track));

      _trackInternalMin = track.InternalBeginStation;
      _trackInternalMax = track.InternalEndStation;
    }

    public string AnalysisName { get; }

    /// <summary>
    /// axis system the profile is aligned to
    /// </summary>
    public BSplineTrack Track { get; }

    public int PointCount => _profilerPoints.Count;

    public double ProfileChainage
    {
      get
      {
        if (_profilerPoints.Count == 0)
           return double.NaN;

        // middle of profile
        double ic = (_profileInternalMin + _profileInternalMax) / 2d;
        // The clamp keeps the chainage a valid track station for EvaluateAtInternalStation in
        // Save.
        if (ic < _trackInternalMin)
          return _trackInternalMin;
        if (ic > _trackInternalMax)
          return _trackInternalMax;
        return ic;
      }
    }

    public double ProfileThickness
    {
      get
      {
        if (_profilerPoints.Count == 0)
          return double.NaN;

        // Epsilon keeps the thickness positive when all points share one station, for example when
        // only one point has been appended.
        return Math.Max(double.Epsilon, _profileInternalMax - _profileInternalMin);
      }
    }

    /// <summary>
    /// use this overload if the coordinates of a profile are computed externally
    /// </summary>
    public void Append(Point3D point)
    {
      // A point whose projection onto the track fails, even with 0.25 m of extrapolation, is
      // rejected before the station range changes.
      if (!Track.TryProjectAndExtrapolate(true, point, true, MaxExtrapolationLength, out ITrackProjectionResult prj))
        throw new ArgumentOutOfRangeException(nameof(point), string.Format(NumberFormatInfo.InvariantInfo, "given point is not perpendicular to track (including {0}m extrapolation)", MaxExtrapolationLength));

      double internalStation = prj.InternalStation;
      this.UpdateProfileInternalStation(internalStation);

      CoordinateOffset ofsToCenter = prj.MeasureOffsetToCenter(true, true);

      var thePoint = new InternalProfilerPoint(ofsToCenter.Lateral, ofsToCenter.Height, internalStation);
      _profilerPoints.Add(thePoint);
    }

    /// <summary>
    /// point is computed and transformed using GEDO profiler and the trolley's canted chainage coordinate system
    /// </summary>
    public void Append(
        double internalStation,
        ITrolley trolley, GEDOProfiler20 profiler, Prism prism, double distanceInMeter, Angle theta)
    {
      if (trolley == null || profiler == null)
        throw new ArgumentNullException();

      // This overload gets its station from the caller, so it is checked here against the track
      // range widened by the extrapolation limit; e.g. a track from 100.0 to 200.0 accepts
      // stations from 99.75 to 200.25.
      double internalStationMin = _trackInternalMin - MaxExtrapolationLength; // allow 250mm extrapolation
      double internalStationMax = _trackInternalMax + MaxExtrapolationLength;

      if (internalStation < internalStationMin || internalStation > internalStationMax)
      {
        string msg = string.Format(
            NumberFormatInfo.InvariantInfo,
            "chainage {0:F3}m out of range [{1:F3}m : {2:F3}m] including {3}m extrapolation",
            internalStation, this._trackInternalMin, this._trackInternalMax, MaxExtrapolationLength);
        throw new ArgumentOutOfRangeException(nameof(internalStation), msg);
      }
      
      // The reading is first computed with CalculateToOrigin, passing the prism only when one is
      // given. The trolley then converts it into its canted frame along the chainage, tied to the
      // track centre at the track top, as the other Append measures the offsets to the centre
      // perpendicular to the cant.
      Point3D withoutTrolley = prism != null
        ? profiler.CalculateToOrigin(distanceInMeter, theta, prism)
        : profiler.CalculateToOrigin(distanceInMeter, theta);

      Point3D p = trolley.ConvertFromOrigin(
          withoutTrolley, Abscissa.Trackcenter, Ordinate.TrackTop, CoordinateSystem.CantedChainage);

      this.UpdateProfileInternalStation(internalStation);

      // The converted point's X and Z are stored as the lateral and height offsets.
      var ip = new InternalProfilerPoint(p.X, p.Z, internalStation);

      _profilerPoints.Add(ip);
    }

    public void Save([NotNull] string filename)
    {
      using (FileStream ofs = File.Create(filename))
      {
        this.Save(ofs);
      }
    }

    public void Save([NotNull] Stream stream)
    {
      // A writer with no points cannot export, since its chainage and thickness are NaN.
      if (_profilerPoints.Count == 0)
        throw new InvalidOperationException("no profiler points have been appended, nothing to export");

      var prfChainage = ProfileChainage;

      // The ScanSection takes a local station, so the internal profile chainage is first evaluated
      // on the track.
      ILocalTrackInfo localTrkInf = Track.EvaluateAtInternalStation(prfChainage);
      double localStation = localTrkInf.LocalStation;

      var scanSection = new ScanSection(
          AnalysisName, Track, localStation, ProfileThickness, Array.Empty<BSplineTrack>());

      using (var writer = new ScanSectionWriter(stream, scanSection))
      {
        foreach (ScanSectionPoint ssp in this.EnumerateScanSectionPoints())
        {
          writer.Write(ssp);
        }
      }
    }

    /// <remarks>
    /// standard profile THK = 0.5m where half thickness is 0.25 and thus 250mm extrapolation is required
    /// </remarks>
    private void UpdateProfileInternalStation(double internalStation)
    {
      // the profile chainage is the center of the measured profile
      // if we do not check the extrapolated points, the profile would shift to the left, if the track is curved to right or vice versa
      
      // update profile chainage according to -0.25m +0.25m extrapolation with respect to track chainage
      if (internalStation < _trackInternalMin) // point below BOT
      {
        // 250mm above BOT
        double reflected = _trackInternalMin + (_trackInternalMin - internalStation);
        // update profile chainage with reflection
        _profileInternalMin = Math.Min(_profileInternalMin, internalStation);
        // Example: with the track begin at 100.0, a point at 99.8 is reflected to 100.2, so the
        // range grows to at least 99.8..100.2 and its middle stays at 100.0 instead of moving
        // before the track.
        _profileInternalMax = Math.Max(_profileInternalMax, reflected);
      }
      else if (internalStation > _trackInternalMax) // point above EOT
      {
        // 250mm below EOT
        double reflected = _trackInternalMax - (internalStation - _trackInternalMax);
        // update profile chainage with reflection
        _profileInternalMin = Math.Min(_profileInternalMin, reflected);
        // The same at the end: with the track end at 200.0, a point at 200.1 is reflected to 199.9
        // for the minimum.
        _profileInternalMax = Math.Max(_profileInternalMax, internalStation);
      }
      else // point is on track
      {
        _profileInternalMin = Math.Min(_profileInternalMin, internalStation);
        _profileInternalMax = Math.Max(_profileInternalMax, internalStation);
      }
    }

    internal IEnumerable<ScanSectionPoint> EnumerateScanSectionPoints()
    {
      foreach (InternalProfilerPoint pp in _profilerPoints)
      {
        // ProfileChainage is read for each point; appending during the enumeration would make the
        // list enumerator throw, so every point uses the same chainage.
        yield return pp.ToScanSectionPoint(ProfileChainage);
      }
    }

    private readonly struct InternalProfilerPoint
    {
      private readonly double _dq;
      private readonly double _dh;
      private readonly double _internalStation;

      public InternalProfilerPoint(double dq, double dh, double internalStation)
      {
        _dq = dq;
        _dh = dh;
        _internalStation = internalStation;
      }

      public ScanSectionPoint ToScanSectionPoint(double internalStation)
      {
        float dq = (float)_dq;
        float dh = (float)_dh;
        // The offsets are narrowed to float, and dc is the point's station relative to the profile
        // chainage, e.g. 100.1 against 100.0 gives about 0.1.
        float dc = (float)(this._internalStation - internalStation);
        return new ScanSectionPoint(dq, dh, dc, ProfilerSectionWriter.FakeReflection);
      }
    }
  }
}
