/*
 * Maintains the one section band used in single-profile mode. A track, a station on it and a half
 * thickness (kept in application settings) define a station interval, and any change to one of
 * them rebuilds that interval and the vertex arrays that draw it. Changing the track keeps the
 * current station if the new track contains it, and otherwise falls back to the track's begin
 * station. GetStationIntervals hands the interval to the profile writer. Draw renders the cached
 * vertices as a translucent green strip with solid end lines and, when scan points are limited,
 * outlines the bounds.
 */
using System;
using System.Collections.Generic;
using FluentValidation;
using SharpGL;
using SharpGL.Enumerations;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Modes
{
    public class SingleProfileModeViewModel : ValidatableViewModelBase<SingleProfileModeViewModel>, IProfileCreator
    {
        /// <summary>
        /// Set by the first constructor call; any later construction throws, so only one instance
        /// exists per process.
        /// </summary>
        private static SingleProfileModeViewModel _singleton;

        private readonly ProfileCreationTool _profileCreationTool;

        private BSplineTrack _track;
        private Station _station;

        /// <summary>
        /// Left and right inner rail edge points in pairs, ordered from the band's start to its
        /// end; null whenever no band can be built.
        /// </summary>
        private double[][] _vertices;
        /// <summary>
        /// Bounds vertices are created only at the band's two end positions; null together with the
        /// vertex array.
        /// </summary>
        private double[][] _verticesBounds;

        private StationInterval _stationInterval;

        public SingleProfileModeViewModel(ProfileCreationTool profileCreationTool)
        {
            if (_singleton != null)
                throw new InvalidOperationException("singleton");
            _singleton = this;

            _profileCreationTool = profileCreationTool;
        }

        public IAnalysis3D ActiveAnalysis { get; set; }

        public BSplineTrack Track
        {
            get => _track;
            set
            {
                if (_track == value)
                    return;
                _track = value;
                OnPropertyChanged(nameof(Track));
                // A null track clears the band. Otherwise UpdateStation rebuilds it and passes
                // false, so assigning a track never broadcasts a position change.
                if (value == null)
                    UpdateIntervalAndVertices();
                else
                {
                    var newStation = value.Contains(Station) ? Station : value.BeginStation;
                    UpdateStation(newStation, false);
                }
            }
        }

        public ProfileCreationMode Mode => ProfileCreationMode.SingleProfile;

        public double HalfProfileThickness
        {
            // Read from and written to application settings, so every reader of that setting sees
            // the same value.
            get => AppSettings.Default.SectionHalfThickness;
            set
            {
                AppSettings.Default.SectionHalfThickness = value;
                OnPropertyChanged(nameof(HalfProfileThickness));
                UpdateIntervalAndVertices();
            }
        }

        public Station Station
        {
            get => _station;
            [Obsolete] set => UpdateStation(value, true);
        }

        /// <summary>
        /// The band is rebuilt before the broadcast, so position listeners see the new station. The
        /// message goes out only when requested and when the station evaluates on the current
        /// track.
        /// </summary>
        internal void UpdateStation(Station value, bool raiseCurrentPositionChanged)
        {
            _station = value;
            OnPropertyChanged(nameof(Station));
            UpdateIntervalAndVertices();

            var track = Track;
            if (raiseCurrentPositionChanged && track != null && track.TryEvaluateAtGlobalStation(value, out var trackInfo))
                TrackMessageBus.RaiseCurrentPositionChanged(this, trackInfo);
        }

        /// <summary>
        /// Write-only trigger. Setting true rebuilds the band so the bounds vertices follow the
        /// tool's current limit settings; setting false does nothing.
        /// </summary>
        public bool LimitScanPointsChanged
        {
            set
            {
                if (value)
                    UpdateIntervalAndVertices();
            }
        }

        public int ExpectedNumberOfProfiles => 1;

        /// <summary>
        /// Yields nothing while the band could not be built, otherwise the single cached interval.
        /// </summary>
        public IEnumerable<StationInterval> GetStationIntervals()
        {
            if (_stationInterval != null)
                yield return _stationInterval;
        }

        public void Draw(OpenGL gl, Point3D cameraOffset)
        {
            if (gl == null)
                return;

            var vertices = _vertices;
            var verticesBounds = _verticesBounds;

            if (vertices == null)
                return;

            gl.Color((byte) (0 * 255), (byte) (1 * 255), (byte) (0 * 255), (byte) 150);
            gl.PolygonMode(FaceMode.FrontAndBack, PolygonMode.Filled);
            gl.LineWidth(1.0f);

            // Vertices come in left/right pairs, so a quad strip fills the rail-to-rail band from
            // start to end at alpha 150.
            gl.Begin(BeginMode.QuadStrip);
            foreach (var v in vertices)
                gl.Vertex(v, cameraOffset);
            gl.End();

            // A built band always holds at least the start and end pairs, so n is at least 4.
            // These two opaque lines are the rail-to-rail segments at the first and last position.
            var n = vertices.Length;
            gl.Color((byte) (0 * 255), (byte) (1 * 255), (byte) (0 * 255), (byte) 255);
            gl.Begin(BeginMode.Lines);
            gl.Vertex(_vertices[0], cameraOffset);
            gl.Vertex(_vertices[1], cameraOffset);
            gl.Vertex(_vertices[n - 1], cameraOffset);
            gl.Vertex(_vertices[n - 2], cameraOffset);
            gl.End();

            // Drawn in Quads mode with line polygons, so every four bounds vertices give one
            // outlined quad rather than a filled one.
            if (_profileCreationTool.LimitScanPoints && verticesBounds != null)
            {
                gl.PolygonMode(FaceMode.FrontAndBack, PolygonMode.Lines);
                gl.Begin(BeginMode.Quads);
                foreach (var v in verticesBounds)
                    gl.Vertex(v, cameraOffset);
                gl.End();
            }
        }

        public void OnVisibleChanged(bool visible)
        {
        }

        protected override IValidator<SingleProfileModeViewModel> Validator()
        {
            return new SingleProfileModeValidator();
        }

        /// <summary>
        /// Rebuilds everything from Track, Station and HalfProfileThickness. A missing track, a
        /// negative thickness or a station that does not evaluate on the track clears all three
        /// cached results, and Draw and GetStationIntervals then produce nothing.
        /// </summary>
        private void UpdateIntervalAndVertices()
        {
            var track = Track;
            if (track == null
                || HalfProfileThickness < 0
                || !track.TryEvaluateAtGlobalStation(Station, out var trackInfo))
            {
                _stationInterval = null;
                _vertices = null;
                _verticesBounds = null;
                return;
            }

            // The interval is built around the track-internal station rather than the global
            // chainage.
            var centerStation = trackInfo.InternalStation;
            var stationInterval = new StationInterval(ActiveAnalysis, track, centerStation, HalfProfileThickness,
                ProfileCreationTool.Bounds);
            _stationInterval = stationInterval;

            var localTrack = track.LocalTrack;

            var vertexList = new List<double[]>();
            var verticesBoundsList = new List<double[]>();

            // Vertex order is the start boundary pair, then one pair per spline knot between the
            // ends, then the end boundary pair, so the strip follows the curve of the track.
            var boundaryInfo = localTrack.EvaluateAtParametric(stationInterval.StartParametric);
            vertexList.Add(boundaryInfo.LeftRailAtInnerEdge.ToArray());
            vertexList.Add(boundaryInfo.RightRailAtInnerEdge.ToArray());
            verticesBoundsList.AddRange(_profileCreationTool.CreateBoundsVertices(boundaryInfo));

            var knotValues = localTrack.ReferenceSpline.ComputeLinearizedKnotValues();
            // The loop adds a pair only for indices from startIndex to endIndex. When startIndex
            // is past endIndex it adds none, and the band is just the two boundary pairs.
            var startIndex = ArrayUtils.BinarySearchIndexAfter(knotValues, stationInterval.StartParametric);
            var endIndex = ArrayUtils.BinarySearchIndexBefore(knotValues, stationInterval.EndParametric);

            for (var i = startIndex; i <= endIndex; i++)
            {
                var trackAtKnot = localTrack.EvaluateAtParametric(knotValues[i]);
                vertexList.Add(trackAtKnot.LeftRailAtInnerEdge.ToArray());
                vertexList.Add(trackAtKnot.RightRailAtInnerEdge.ToArray());
            }

            var boundaryInfo2 = localTrack.EvaluateAtParametric(stationInterval.EndParametric);
            vertexList.Add(boundaryInfo2.LeftRailAtInnerEdge.ToArray());
            vertexList.Add(boundaryInfo2.RightRailAtInnerEdge.ToArray());
            verticesBoundsList.AddRange(_profileCreationTool.CreateBoundsVertices(boundaryInfo2));

            _vertices = vertexList.ToArray();
            _verticesBounds = verticesBoundsList.ToArray();
        }
    }
}
