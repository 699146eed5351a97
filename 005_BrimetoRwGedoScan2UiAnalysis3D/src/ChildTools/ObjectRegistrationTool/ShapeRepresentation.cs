/*
 * View model for one registered line: its length, vertex count, start chainage, and the smallest
 * and largest lateral offset and height measured against a track. The track is the linked track
 * whose name equals the line's header, otherwise the analysis's primary track. If the line's file
 * content isn't loaded yet, the track is kept and the line's PropertyChanged is watched until the
 * status reads Loaded. The values are then computed once, the handler is removed and the dependent
 * properties are announced. It also draws the line in blue with its header as a label and can
 * delete the line.
 */
using System;
using System.Linq;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Lines;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.ViewModels.ObservableFiles;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ObjectRegistrationTool
{
    /// <summary>
    /// Default implementation for children in <see cref="ObjectRegistrationTool"/>.
    /// </summary>
    public class ShapeRepresentation : ViewModelBase
    {
        /// <summary>
        /// Backing fields for the four range properties, whose setters skip changes of 0.00001 m or
        /// less.
        /// </summary>
        private double _minOffset;
        private double _maxOffset;
        private double _minElevation;
        private double _maxElevation;
        /// <summary>
        /// Kept only while content loading is deferred; it is set to null once the values are
        /// computed.
        /// </summary>
        private ILinkedTrack _linkedTrackForDeferredLoading;

        /// <summary>
        /// Initializes a new instance of the <see cref="ShapeRepresentation"/> class.
        /// </summary>
        /// <param name="line">The object line for this shape representation.</param>
        /// <param name="analysis">The analysis object for this line.</param>
        public ShapeRepresentation(ILineObject line, IAnalysis3D analysis)
        {
            LineObject = line ?? throw new ArgumentNullException(nameof(line));

            // The backing fields already start at 0, so these assignments fall under the setter
            // tolerance and raise no notifications.
            MinOffset = 0;
            MaxOffset = 0;
            MinElevation = 0;
            MaxElevation = 0;

            MeasurementMode = MeasurementMode.Line;

            // The match is exact name equality; with no match and no primary track, linkedTrack is
            // null and only Length and NVertices get set.
            var linkedTrack = analysis.LinkedTracks.FirstOrDefault(t => t.Name == LineObject.Header) ??
                              analysis.PrimaryTrack;
            if (line.FileContentStatus == FileContentStatus.Loaded)
            {
                _linkedTrackForDeferredLoading = null;
                SetContentAfterLoading(linkedTrack?.Track);
            }
            else
            {
                _linkedTrackForDeferredLoading = linkedTrack;
                LineObject.PropertyChanged += LineObjectOnPropertyChanged;
            }
        }

        /// <summary>
        /// Runs on every property change of the line, but does nothing until the status is Loaded.
        /// </summary>
        private void LineObjectOnPropertyChanged(object sender, EventArgs args)
        {
            if (LineObject.FileContentStatus != FileContentStatus.Loaded)
            {
                return;
            }

            var linkedTrack = _linkedTrackForDeferredLoading?.Track;
            _linkedTrackForDeferredLoading = null;
            // Unsubscribing here means the values are computed only once, even if the line raises
            // later changes.
            LineObject.PropertyChanged -= LineObjectOnPropertyChanged;

            SetContentAfterLoading(linkedTrack);

            // These getters read line data or properties whose setters don't notify, so they are
            // announced by hand; the range properties notify through their own setters.
            OnPropertyChanged(nameof(FeatureCode));
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(Length));
            OnPropertyChanged(nameof(StartChainage));
            OnPropertyChanged(nameof(NVertices));
        }

        private void SetContentAfterLoading(BSplineTrack track)
        {
            Length = LineObject.Line.Line.Length();

            // Line types that GetVertices doesn't handle give 0 vertices.
            NVertices = GetVertices()?.Length ?? 0;

            if (track != null)
            {
                // Without a track, StartProjection stays null and the range properties keep their
                // initial zeros.
                StartProjection = GetStartProjection(track);

                SetMinMaxOffsets(track);
            }
        }

        /// <summary>
        /// Gets the Line object of this shape representation.
        /// </summary>
        public ILineObject LineObject { get; }

        /// <summary>
        /// Gets the measurement mode of this line's shape.
        /// </summary>
        public MeasurementMode MeasurementMode { get; }

        /// <summary>
        /// Gets the name of this line.
        /// </summary>
        public string Name => this.LineObject.Header;

        /// <summary>
        /// Gets the starting chainage of this line.
        /// </summary>
        public Station StartChainage => this.StartProjection?.GlobalStation ?? default;

        /// <summary>
        /// Gets the feature code associated with this object.
        /// </summary>
        public string FeatureCode => this.LineObject?.FeatureCode;

        /// <summary>
        /// Gets the length of this line in meters.
        /// </summary>
        public double Length { get; private set; }

        /// <summary>
        /// Gets or sets the minimum lateral distance of this line from the track in meters.
        /// </summary>
        public double MinOffset
        {
            get => _minOffset;
            set
            {
                // A change within 0.00001 m is treated as no change and raises no notification.
                if (Math.Abs(_minOffset - value) > 0.00001)
                {
                    _minOffset = value;
                    OnPropertyChanged(nameof(MinOffset));
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum lateral distance of this line from the track in meters.
        /// </summary>
        public double MaxOffset
        {
            get => _maxOffset;
            set
            {
                if (Math.Abs(_maxOffset - value) > 0.00001)
                {
                    _maxOffset = value;
                    OnPropertyChanged(nameof(MaxOffset));
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum height of this line above the track in meters.
        /// </summary>
        public double MinElevation
        {
            get => _minElevation;
            set
            {
                if (Math.Abs(_minElevation - value) > 0.00001)
                {
                    _minElevation = value;
                    OnPropertyChanged(nameof(MinElevation));
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum height of this line above the track in meters.
        /// </summary>
        public double MaxElevation
        {
            get => _maxElevation;
            set
            {
                if (Math.Abs(_maxElevation - value) > 0.00001)
                {
                    _maxElevation = value;
                    OnPropertyChanged(nameof(MaxElevation));
                }
            }
        }

        /// <summary>
        /// Gets the projection of this line's start vertex onto the track.
        /// </summary>
        public ITrackProjectionResult StartProjection { get; private set; }

        /// <summary>
        /// Gets the number of vertices in this line.
        /// </summary>
        public int NVertices { get; private set; }

        /// <summary>
        /// Deletes the line this instance represents.
        /// </summary>
        public void DeleteLine()
        {
            this.LineObject.RemoveSelf();
        }

        /// <summary>
        /// Draws the line this instance represents.
        /// </summary>
        /// <param name="gl">The OpenGL instance.</param>
        /// <param name="cameraOffset">The camera offset.</param>
        public void Draw(SharpGL.OpenGL gl, Point3D cameraOffset)
        {
            if (this.LineObject?.Line?.Line == null)
            {
                return;
            }

            var glLine = new PolyLine(this.LineObject.Line.Line)
            {
                Color = System.Windows.Media.Color.FromRgb(0, 0, 255),
            };
            // The label sits at parametric position 0.5 of the line.
            var center = this.LineObject.Line.Line.EvaluateAtParametric(0.5);
            glLine.Draw(gl, cameraOffset);
            var glLabel = new OpenGl3DMarker(center, this.LineObject.Header, 0.7, 0.001, "Arial", 2);
            glLabel.Draw(gl, cameraOffset);
        }

        private ITrackProjectionResult GetStartProjection(BSplineTrack track)
        {
            var start = this.LineObject.Line.Line.EvaluateAtParametric(0);
            // When projection fails the result is null, and StartChainage then falls back to the
            // default Station.
            if (track != null && track.TryProject(true, start, true, out var result))
            {
                return result;
            }

            return null;
        }

        private void SetMinMaxOffsets(BSplineTrack track)
        {
            // The offset maximum starts at 0, the height maximum at double.MinValue and the minima
            // at double.MaxValue, so the first projected sample sets the height maximum and each
            // minimum.
            MaxOffset = 0;
            MaxElevation = double.MinValue;
            var projected = false;
            MinElevation = double.MaxValue;
            MinOffset = double.MaxValue;

            // Samples every 0.1 m from the start; for a length of 0.35 the stations are 0, 0.1,
            // 0.2 and 0.3, and a zero length gives no samples.
            for (var sta = 0.0; sta < this.Length; sta += 0.1)
            {
                var point = this.LineObject.Line.Line.EvaluateAtStation(sta, 0, Length);
                if (track.TryProject(true, point, true, out var projectionResult))
                {
                    projected = true;
                    // Lateral offsets are compared as absolute values, so the side of the track
                    // doesn't affect MinOffset or MaxOffset; heights keep their sign.
                    var offset = projectionResult.MeasureOffset(projectionResult.TrackCenter, true, true);

                    if (offset.Height > MaxElevation)
                    {
                        MaxElevation = offset.Height;
                    }

                    if (offset.Height < MinElevation)
                    {
                        MinElevation = offset.Height;
                    }

                    if (Math.Abs(offset.Lateral) > MaxOffset)
                    {
                        MaxOffset = Math.Abs(offset.Lateral);
                    }

                    if (Math.Abs(offset.Lateral) < MinOffset)
                    {
                        MinOffset = Math.Abs(offset.Lateral);
                    }
                }
            }

            if (!projected)
            {
                MinOffset = 0;
                MinElevation = 0;
                MaxElevation = 0;
            }
        }

        /// <summary>
        /// Overhead lines give their control points and shape tracing lines their coordinates; any
        /// other line type gives null.
        /// </summary>
        public Point3D[] GetVertices()
        {
            switch (LineObject.Line)
            {
                case OverheadLine overheadLine:
                    return overheadLine.Line.ControlPoints;
                case ShapeTracingLine shapeTracingLine:
                    return shapeTracingLine.Coordinates;
                default:
                    return null;
            }
        }
    }
}
