/*
 * Generates evenly spaced profiles between the start and end stations of a shared station range,
 * one every StepSize, and previews them in the 3D view. Changes to the range, half thickness, step
 * size or LimitScanPoints all run UpdateIntervalAndVertices. That method enumerates the stations,
 * updates ExpectedNumberOfProfiles and caches the vertex arrays that Draw reads later.
 * EnumerateTrackInfos is the single source of stations, and both GetStationIntervals and the
 * preview derive from it. Only one instance may ever be constructed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluentValidation;
using SharpGL;
using SharpGL.Enumerations;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer.Objects;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.Track.Geometry;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Modes
{
  /// <summary>
  /// A profile generator for profiles where the user can specify a max. and min. station and a step size in order to
  /// extract profiles.
  /// </summary>
  public class MultiProfileModeViewModel : ValidatableViewModelBase<MultiProfileModeViewModel>, IProfileCreator
  {
    /// <summary>
    /// Set by the first constructor call and never cleared, so any later construction throws
    /// InvalidOperationException.
    /// </summary>
    private static MultiProfileModeViewModel _singleton;
    private readonly ProfileCreationTool _profileCreationTool;

    /// <summary>
    /// Gets the range on the track for multiprofile tool.
    /// </summary>
    public StationRangeSelectionViewModel StationRange { get; } = StationRangeSelectionViewModel.GetOrCreate();

    /// <summary>
    /// Constructor should have been internal, but the XAML requires that we have a public constructor.
    /// </summary>
    public MultiProfileModeViewModel(ProfileCreationTool profileCreationTool)
    {
      if (_singleton != null)
      {
        throw new InvalidOperationException("singleton");
      }
      _singleton               = this;
      _profileCreationTool = profileCreationTool;
      // StationRange comes from GetOrCreate, and every change to its range recomputes the stations
      // and the preview vertices.
      StationRange.StationRangeChanged += (_, _) => UpdateIntervalAndVertices();
    }

    /// <summary>
    /// Gets the profile creation mode.
    /// </summary>
    public ProfileCreationMode Mode => ProfileCreationMode.MultipleProfiles;

    /// <summary>
    /// Gets or sets the current profile creation half thickness.
    /// </summary>
    public double HalfProfileThickness
    {
      // The value is read from and written to AppSettings.Default rather than a field, so it
      // always reflects what the settings object holds.
      get => AppSettings.Default.SectionHalfThickness;
      set
      {
        AppSettings.Default.SectionHalfThickness = value;
        OnPropertyChanged(nameof(HalfProfileThickness));
        UpdateIntervalAndVertices();
      }
    }


    /// <summary>
    /// Gets or sets wether the client changed the <see cref="ProfileCreationTool.LimitScanPoints"/> property.
    /// </summary>
    public bool LimitScanPointsChanged
    {
      set
      {
        // This property has only a setter; true triggers a recompute, and false is ignored.
        if (value)
        {
          UpdateIntervalAndVertices();
        }
      }
    }

    /// <summary>
    /// Gets or sets the track.
    /// </summary>
    BSplineTrack IProfileCreator.Track
    {
      get => StationRange.Track;
      // This explicit implementation forwards to StationRange, so setting the track here changes
      // the shared range's track.
      set => StationRange.Track = value;
    }

    /// <summary>
    /// Gets or sets the active analysis.
    /// </summary>
    public IAnalysis3D ActiveAnalysis { get; set; }

    /// <summary>
    /// Gets the step size of the RangeProfileMode in meter.
    /// </summary>
    public double StepSize
    {
      get => _stepSize;
      set
      {
        _stepSize = value;
        OnPropertyChanged(nameof(StepSize));
        UpdateIntervalAndVertices();
      }
    }

    /// <summary>
    /// Gets or sets the expected number of profiles.
    /// </summary>
    public int ExpectedNumberOfProfiles
    {
      get => _expectedNumberOfProfiles;
      private set
      {
        if (_expectedNumberOfProfiles != value)
        {
          _expectedNumberOfProfiles = value;
          OnPropertyChanged(nameof(ExpectedNumberOfProfiles));
        }
      }
    }

    /// <summary>
    /// Gets the profile intervals.
    /// </summary>
    /// <returns>A collection of next profile interval for extracting profiles.</returns>
    public IEnumerable<StationInterval> GetStationIntervals()
    {
      var track = StationRange.Track;
      foreach (var trackInfo in EnumerateTrackInfos())
      {
        // The middle entry is the unclipped centre station; the interval gets the full
        // HalfProfileThickness, while the preview quad uses the left and right stations clipped to
        // the range.
        var stationInMeter = trackInfo[1].InternalStation;
        var item = new StationInterval(ActiveAnalysis, track, stationInMeter, HalfProfileThickness, ProfileCreationTool.Bounds);
        yield return item;
      }
    }
    
    /// <summary>
    /// Draws the info for this current profile creator. It is responsible for showing the user the current profile creation
    /// setup.
    /// </summary>
    /// <param name="gl">The OpenGL context.</param>
    /// <param name="cameraOffset">The current camera offset.</param>
    public void Draw(OpenGL gl, Point3D cameraOffset)
    {
      if (gl == null)
      {
        return;
      }
      // The cached arrays are read into locals once, so a recompute that replaces the fields
      // during drawing cannot mix old and new arrays.
      double[][] verticesStart = _verticesStart;
      double[][] verticesEnd = _verticesEnd;
      double[][] verticesBounds = _verticesBounds;
      
      if (verticesStart == null)
      {
        return;
      }
      
      gl.LineWidth(1f);
      // A null end array means at most 20 profiles, all drawn as plain quads; otherwise only the
      // first and last ten are drawn with the fading variant.
      if (verticesEnd == null)
      {
        gl.DrawQuads(verticesStart, 0, 255, 0, cameraOffset);
      }
      else
      {
        gl.DrawFadingQuads(verticesStart, 0, 255, 0, cameraOffset);
        gl.DrawFadingQuads(verticesEnd, 0, 255, 0, cameraOffset);
      }

      // The bounds outline appears only when the tool limits scan points; the Lines polygon mode
      // draws each group of four vertices as an outline instead of a fill.
      if (_profileCreationTool.LimitScanPoints && verticesBounds != null)
      {
        gl.Color((byte)0, (byte)255, (byte)0, (byte)255);
        gl.PolygonMode(FaceMode.FrontAndBack, PolygonMode.Lines);
        gl.Begin(BeginMode.Quads);
        foreach (var vertex in verticesBounds)
        {
          gl.Vertex(vertex, cameraOffset);
        }

        gl.End();
      }
    }

    /// <summary>
    /// Called by the UI whenever the owning control is visible or hidden.
    /// </summary>
    /// <param name="visible">If <c>true</c> the profile tool is visible.</param>
    public void OnVisibleChanged(bool visible)
    {
    }

    /// <summary>
    /// Gets the fluent validator for this view model.
    /// </summary>
    /// <returns>This view model validator.</returns>
    protected override IValidator<MultiProfileModeViewModel> Validator()
    {
      return new MultiProfileModeValidator();
    }

    private IEnumerable<ITrackInfo[]> EnumerateTrackInfos()
    {
      var globalTrack = StationRange.Track;
      double halfThickness = HalfProfileThickness;
      double stepSize = StepSize;

      // A missing track, negative half thickness or non-positive step yields no stations, which
      // also keeps the loop below from running forever.
      if (globalTrack == null || halfThickness < 0 || stepSize <= 0)
      {
        yield break;
      }

      double internalMin = StationRange.InternalStartStation;
      double internalMax = StationRange.InternalEndStation;

      // A range with validation errors, an empty range or an inverted range yields nothing.
      if (StationRange.HasErrors || internalMin >= internalMax)
      {
        yield break;
      }

      // Each station is computed from the index rather than by repeated addition, which avoids
      // accumulated drift; for example, start 100, end 110 and step 3 give 100, 103, 106 and 109,
      // while step 5 gives 100, 105 and 110, so the end is included when the step hits it exactly.
      for (int i = 0; (internalMin + i * stepSize) <= internalMax; i++)
      {
        double internalStationInMeter = internalMin + i * stepSize;

        // Slice edges are clamped to the range; for example, centre 100 with half thickness 0.5 at
        // start 100 gives left 100 and right 100.5.
        double left = Math.Max(internalMin, internalStationInMeter - halfThickness);
        double right = Math.Min(internalMax, internalStationInMeter + halfThickness);
        // A station is skipped if any of the three evaluations fails, so the profile count can be
        // lower than the step arithmetic suggests.
        if (globalTrack.TryEvaluateAtInternalStation(left, out var leftInfo) &&
            globalTrack.TryEvaluateAtInternalStation(internalStationInMeter, out var centerInfo) &&
            globalTrack.TryEvaluateAtInternalStation(right, out var rightInfo))
        {
          yield return new[] { leftInfo, centerInfo, rightInfo };
        }
      }
    }

    private void UpdateIntervalAndVertices()
    {
      // Vertices are evaluated on the local track by parametric value; with no track, the method
      // returns early and the previous cache and count are left untouched.
      var track = StationRange.Track?.LocalTrack;
      if (track == null)
      {
        return;
      }

      // The array is materialised because its length and indexed access are needed below.
      var trackInfos = EnumerateTrackInfos().ToArray();

      int numProfiles = trackInfos.Length;
      ExpectedNumberOfProfiles = numProfiles;

      var verticesStart = new List<double[]>();
      var verticesBounds = new List<double[]>();
      var stationRanges = GetStationIntervals().ToArray();
      if (stationRanges.Length > 0)
      {
        int i = 0;
        foreach (var stationRange in stationRanges)
        {
          // Only the first two intervals contribute bounds vertices, each from its start and end
          // parametric positions.
          if (i > 1)
          {
            // Only the first 2 bounds are needed!
            break;
          }

          var trackInfo0 = track.EvaluateAtParametric(stationRange.StartParametric);
          verticesBounds.AddRange(_profileCreationTool.CreateBoundsVertices(trackInfo0));

          var trackInfo1 = track.EvaluateAtParametric(stationRange.EndParametric);
          verticesBounds.AddRange(_profileCreationTool.CreateBoundsVertices(trackInfo1));
          _verticesBounds = verticesBounds.ToArray();
          ++i;
        }
      }
      else
      {
        _verticesBounds = null;
      }

      // For example, with 25 profiles the start list gets indices 0 to 9 and the end list gets 24
      // down to 15, so indices 10 to 14 are not previewed.
      if (numProfiles <= 20)
      {
        foreach (var vertices in trackInfos)
        {
          foreach (var vertex in CreateVertices(vertices))
          {
            verticesStart.Add(vertex);
          }
        }

        _verticesStart = verticesStart.ToArray();
        _verticesEnd   = null;
      }
      else
      {
        var verticesEnd = new List<double[]>();
        for (int i = 0; i < 10; ++i)
        {
          foreach (var vertex in CreateVertices(trackInfos[i]))
          {
            verticesStart.Add(vertex);
          }

          foreach (var vertex in CreateVertices(trackInfos[numProfiles - i - 1]))
          {
            verticesEnd.Add(vertex);
          }
        }

        _verticesStart = verticesStart.ToArray();
        _verticesEnd   = verticesEnd.ToArray();
      }
    }

    /// <summary>
    /// Each quad goes from the left and right rail edges of the clipped left station to those of
    /// the clipped right station, listed in order around the slice.
    /// </summary>
    private static IEnumerable<double[]> CreateVertices(ITrackInfo[] trackInfos)
    {
      yield return trackInfos[0].LeftRailAtInnerEdge.ToArray();
      yield return trackInfos[0].RightRailAtInnerEdge.ToArray();
      yield return trackInfos[2].RightRailAtInnerEdge.ToArray();
      yield return trackInfos[2].LeftRailAtInnerEdge.ToArray();
    }

    private double[][] _verticesStart;
    private double[][] _verticesEnd;
    private double[][] _verticesBounds;
    private int _expectedNumberOfProfiles;
    /// <summary>
    /// Default step between profile stations.
    /// </summary>
    private double _stepSize = 3;
  }
}
