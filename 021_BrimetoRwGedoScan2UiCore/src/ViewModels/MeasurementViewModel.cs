/*
 * Measures how far a projected point lies sideways and in height from a reference on the track,
 * and draws that offset as a triangle in the 3D view. Both constructors fix the reference point
 * and the two measuring directions first. They then compute the offset once through the projection
 * result and look up the design radius at the point's station. All later properties are read-only
 * or pass straight through to the projection result, and Draw rebuilds the triangle from the
 * stored reference and lateral offset on each call.
 */
using System;
using SharpGL;
using SharpGL.Enumerations;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

namespace Brimeto.Rw.GedoScan2.Ui.Core.ViewModels
{
    public class MeasurementViewModel : IOpenGlObject
    {
        /// <summary>
        /// Computed once in the constructor from ReferencePoint and the two perpendicular flags;
        /// LateralOffset and HeightOffset only read it, so the reference and flags must be set
        /// before it.
        /// </summary>
        private readonly CoordinateOffset _offset;

        /// <summary>
        /// Measure lateral and height coordinates of a projected point
        /// </summary>
        /// <param name="trackName"></param>
        /// <param name="trackProjectionResult"></param>
        /// <param name="perpendicularToGradient">true to measure perpendicular to the gradient</param>
        /// <param name="perpendicularToCant">true to measure perpendicular to the cant inclination, false to measure vertically</param>
        /// <param name="track"></param>
        public MeasurementViewModel(string trackName, ITrackProjectionResult trackProjectionResult, bool perpendicularToGradient, bool perpendicularToCant, BSplineTrack track)
        {
            TrackName = trackName;
            TrackProjectionResult = trackProjectionResult;
            PerpendicularToGradient = perpendicularToGradient;
            PerpendicularToCant = perpendicularToCant;
            // The mode follows from perpendicularToCant alone: true gives SuperElevation and false
            // gives TrackCenter, and both use the track center as reference, as in the matching
            // cases of the other constructor.
            MeasurementMode = perpendicularToCant ? GedoScan2.Core.MeasurementMode.SuperElevation : GedoScan2.Core.MeasurementMode.TrackCenter;
            ReferencePoint = trackProjectionResult.TrackCenter;
            _offset = trackProjectionResult.MeasureOffset(ReferencePoint, perpendicularToGradient, perpendicularToCant);
            HorizontalDesignRadius = GetHorizontalDesignRadiusOrNaN(track, trackProjectionResult);
        }

        public MeasurementViewModel(string trackName, ITrackProjectionResult trackProjectionResult, bool perpendicularToGradient, BSplineTrack track, GedoScan2.Core.MeasurementMode mode = GedoScan2.Core.MeasurementMode.SuperElevation)
        {
            TrackName = trackName;
            TrackProjectionResult = trackProjectionResult;
            PerpendicularToGradient = perpendicularToGradient;
            MeasurementMode = mode;

            // The mode alone decides PerpendicularToCant and the reference point;
            // PerpendicularToGradient stays as the caller passed it.
            switch (mode)
            {
                case GedoScan2.Core.MeasurementMode.TrackCenter:
                case GedoScan2.Core.MeasurementMode.DistanceToGround:
                    PerpendicularToCant = false;
                    ReferencePoint = trackProjectionResult.TrackCenter;
                    break;

                // Orientation (the sphere target) measures in the track's own orientation, like
                // SuperElevation.
                case GedoScan2.Core.MeasurementMode.SuperElevation:
                case GedoScan2.Core.MeasurementMode.Orientation:
                case GedoScan2.Core.MeasurementMode.TrackToGround:
                    PerpendicularToCant = true;
                    ReferencePoint = trackProjectionResult.TrackCenter;
                    break;

                // The rail is chosen from the offset to the center measured vertically, the same
                // way the final offset is measured below.
                case GedoScan2.Core.MeasurementMode.SuperElevationVertical:
                    PerpendicularToCant = false;
                    ReferencePoint = GetCloserRailInnerEdge(trackProjectionResult, perpendicularToGradient, false);
                    break;

                // Measured perpendicular to the cant both for choosing the rail and for the final
                // offset.
                case GedoScan2.Core.MeasurementMode.SuperElevationPerpendicular:
                    PerpendicularToCant = true;
                    ReferencePoint = GetCloserRailInnerEdge(trackProjectionResult, perpendicularToGradient, true);
                    break;

                case GedoScan2.Core.MeasurementMode.Std:
                    PerpendicularToCant = false;
                    ReferencePoint = trackProjectionResult.GetTrackAxisDbStd();
                    break;

                // Any value outside these modes throws, so no object exists with an unset
                // reference point.
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }

            // Uses the properties rather than the parameters, because PerpendicularToCant is only
            // known after the switch.
            _offset = trackProjectionResult.MeasureOffset(ReferencePoint, PerpendicularToGradient, PerpendicularToCant);
            HorizontalDesignRadius = GetHorizontalDesignRadiusOrNaN(track, trackProjectionResult);
        }

        public string TrackName { get; }
        public ITrackProjectionResult TrackProjectionResult { get; }
        public Station GlobalStation => TrackProjectionResult.GlobalStation;
        public double InternalStation => TrackProjectionResult.InternalStation;
        public double LocalStation => TrackProjectionResult.LocalStation;
        public double CantInMeters => TrackProjectionResult.GetCant();
        public double Gauge => TrackProjectionResult.Gauge;
        /// <summary>
        /// A Left height reference rail means cant to the right and Right means cant to the left;
        /// with neither, the sign of the inclination decides, and zero counts as right.
        /// </summary>
        public bool CantRight => TrackProjectionResult.HeightReferenceRail switch
        {
            Rw.Core.Side.Left => true,
            Rw.Core.Side.Right => false,
            _ => TrackProjectionResult.Inclination >= 0.0
        };
        public GedoScan2.Core.MeasurementMode MeasurementMode { get; }
        public bool PerpendicularToGradient { get; }
        public bool PerpendicularToCant { get; }

        /// <summary>
        /// Track center, a rail's inner edge or the GetTrackAxisDbStd point, depending on the mode;
        /// the offsets are measured from this point.
        /// </summary>
        public Point3D ReferencePoint { get; }
        public double LateralOffset => _offset.Lateral;
        public double HeightOffset => _offset.Height;

        /// <summary>
        /// Gets the horizontal design radius of the track in units of the coordinate system.
        /// The radius can either be positive or negative, depending on track direction, <see cref="double.PositiveInfinity"/> for a straight section or <see cref="double.NaN"/> if no horizontal design radius could be found.
        /// </summary>
        public double HorizontalDesignRadius { get; }

        /// <summary>
        /// Gets a value indicating whether the measurement has a defined <see cref="HorizontalDesignRadius"/> because either <see cref="double.PositiveInfinity"/> or any number is available.
        /// </summary>
        public bool HasHorizontalDesignRadius => !double.IsNaN(HorizontalDesignRadius);

        public void Draw(OpenGL gl, Point3D cameraOffset)
        {
            // All three corners are shifted by the same camera offset, so the triangle keeps its
            // shape.
            var picked = TrackProjectionResult.OriginalPoint - cameraOffset;
            var reference = ReferencePoint - cameraOffset;
            // The third corner is asked to move the reference by the lateral offset with a height
            // of 0.0, in the same measuring directions, so one leg runs sideways and the other up
            // or down to the picked point.
            var intermediate = TrackProjectionResult.TransformPoint(reference, LateralOffset, 0.0, PerpendicularToGradient, PerpendicularToCant);

            // Yellow (green 0xff) when the picked point lies above that corner, orange (green
            // 0x7f) otherwise; e.g. picked Z 2.40 against corner Z 2.35 draws yellow, and equal
            // heights draw orange.
            var g = picked.Z > intermediate.Z ? (byte)0xff : (byte)0x7f;

            gl.LineWidth(1);
            gl.Color((byte)0xff, g, (byte)0, (byte)0xff);
            gl.PolygonMode(FaceMode.FrontAndBack, PolygonMode.Lines);
            gl.Begin(BeginMode.LineLoop);
            {
                gl.Vertex(picked.X, picked.Y, picked.Z);
                gl.Vertex(intermediate.X, intermediate.Y, intermediate.Z);
                gl.Vertex(reference.X, reference.Y, reference.Z);
            }
            gl.End();

            // The same corners are filled at half alpha (0x7f) after the opaque outline, so the
            // outline stays visible.
            gl.Color((byte)0xff, g, (byte)0, (byte)0x7f);
            gl.PolygonMode(FaceMode.FrontAndBack, PolygonMode.Filled);
            gl.Begin(BeginMode.Triangles);
            {
                gl.Vertex(picked.X, picked.Y, picked.Z);
                gl.Vertex(intermediate.X, intermediate.Y, intermediate.Z);
                gl.Vertex(reference.X, reference.Y, reference.Z);
            }
            gl.End();
        }

        /// <summary>
        /// Returns the right rail's inner edge for a positive lateral offset and the left one
        /// otherwise, so a point exactly on the center (offset 0) takes the left rail.
        /// </summary>
        private static Point3D GetCloserRailInnerEdge(ILocalTrackProjectionResult projectionResult, bool perpendicularToGradient, bool perpendicularToCant)
        {
            ArgumentNullException.ThrowIfNull(projectionResult, nameof(projectionResult));
            var offset = projectionResult.MeasureOffsetToCenter(perpendicularToGradient, perpendicularToCant);
            return offset.Lateral > 0 ? projectionResult.RightRailAtInnerEdge : projectionResult.LeftRailAtInnerEdge;
        }

        /// <summary>
        /// Gets the design radius in meters of a track at the specified position.
        /// </summary>
        /// <param name="track">The track to get the value from. If this parameter is null, the return value is always <see cref="double.NaN"/>.</param>
        /// <param name="ti">The target position determined by the track. If this parameter is null, the return value is always <see cref="double.NaN"/>.</param>
        /// <returns>The horizontal design radius in meters of the <paramref name="track"/>.
        /// The radius can either be positive or negative, depending on track direction, <see cref="double.PositiveInfinity"/> for a straight section or <see cref="double.NaN"/> if no horizontal design radius could be found.</returns>
        private static double GetHorizontalDesignRadiusOrNaN(BSplineTrack? track, ILocalTrackInfo? ti)
        {
            const double MaxFactor = 50000;

            if (track == null || ti == null)
            {
                return double.NaN;
            }

            // In a straight sections are no discretization points with radius network jobs are created,
            // only a radius of 0.0 at the start and a *really high* radius at the end.
            // We don't know how high the value is at the end as this value is network dependent.
            // Here we set the PositiveInfinity radius if the end of the straight is measured.
            // We do this by having a max factor. All values over this factor are Infinity.
            // We are aware of sections longer 50000 m ... but this is our best guess!
            // In any case, NaN is not 'correct'. NaN means our service doesn't give use any data.
            if (!track.Metadata.TryInterpolateHorizontalRadius(ti.LocalStation, out var radius))
            {
                return double.NaN;
            }

            // Worked values: 0.0 or -60000 give PositiveInfinity, while 800 and -800 are returned
            // unchanged, so the sign survives only for real curves.
            if (radius.Equals(0.0) || Math.Abs(radius) > MaxFactor)
            {
                return double.PositiveInfinity;
            }

            return radius;
        }
    }
}
