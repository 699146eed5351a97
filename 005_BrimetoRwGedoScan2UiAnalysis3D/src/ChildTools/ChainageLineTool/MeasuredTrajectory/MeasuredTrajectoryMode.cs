/*
 * Lets the user assign a custom station at a clicked scan point and optionally reverse the
 * chainage direction of the current track, then builds a modified track from those choices.
 * Clicking a scan point seeds CustomStation from that measurement's global station. Every edit to
 * the station or the direction recomputes HasUnsavedChanges by comparing against the measurement.
 * A track change resets both values. Draw marks the chosen direction with a triangle at the
 * measurement's projected track centre.
 */
using System;
using System.Linq.Expressions;
using Microsoft.Extensions.Logging;
using SharpGL;
using SharpGL.Enumerations;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.Shared;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.MeasuredTrajectory
{
    internal class MeasuredTrajectoryMode : ChainageLineToolModeBase<MeasuredTrajectoryMode>
    {
        /// <summary>
        /// Holds the station to assign at the measurement's reference point. It becomes default
        /// after a track change.
        /// </summary>
        private Station _customStation;
        private bool _reverseDirection;

        internal MeasuredTrajectoryMode(ILogger logger)
            : base(logger)
        { }

        public override ChainageLineToolMode Mode => ChainageLineToolMode.MeasuredTrajectory;

        public Station CustomStation
        {
            get => _customStation;
            set
            {
                // An overlength station is rebuilt from its value and chainage line, with false
                // passed as the second argument; any other station is stored as given. There is no
                // equality guard here, so every assignment raises PropertyChanged, even with an
                // unchanged value.
                _customStation = value.IsOverlength ? new Station(value.Value, false, value.GetChainageLine()) : value;
                OnPropertyChanged(nameof(CustomStation));
                HasUnsavedChanges = CheckForUnsavedChanges();
            }
        }

        public bool ReverseDirection
        {
            get => _reverseDirection;
            set
            {
                // This early return suppresses redundant notifications and recomputation.
                // CustomStation has no such guard.
                if (_reverseDirection == value)
                    return;

                _reverseDirection = value;

                OnPropertyChanged(nameof(ReverseDirection));
                HasUnsavedChanges = CheckForUnsavedChanges();
            }
        }

        private bool CheckForUnsavedChanges()
        {
            var measurement = Measurement;
            if (measurement == null)
                return false;

            // Any reversal counts as a change. Without reversal, the station must differ from the
            // measurement's own global station. With no measurement selected there is nothing to
            // compare against, so the result is false.
            return _reverseDirection || _customStation != measurement.GlobalStation;
        }

        public override BSplineTrack CreateNewTrackWithUpdatedChainage()
        {
            var track = Track;
            if (track == null)
                throw new InvalidOperationException();

            var customStation = CustomStation;
            var reverse = ReverseDirection;
            // The reference point and the PerpendicularToGradient value both come from the
            // selected measurement, which must exist or the call throws.
            var point = (Measurement ?? throw new InvalidOperationException()).ReferencePoint;
            var perpendicularToGradient = Measurement.PerpendicularToGradient;

            // The result is built on the objects returned by Copy(), not on the current track's
            // own instances. The cast throws InvalidCastException if the copy is not a
            // LocalBSplineTrack.
            var localTrack = (LocalBSplineTrack)track.LocalTrack.Copy();
            var chainageLine = track.ChainageLine.Copy();
            var result = new BSplineTrack(localTrack, chainageLine);

            if (reverse)
                result.SetCustomStationAndReverseDirection(point, customStation, perpendicularToGradient);
            else
                result.SetCustomStation(point, customStation, perpendicularToGradient);

            return result;
        }

        protected override void OnTrackChanged(BSplineTrack? track)
        {
            // CustomStation is reset first, so its recomputation may still see an old reversal.
            // The ReverseDirection setter then recomputes again, unless the direction was already
            // false.
            CustomStation = default;
            ReverseDirection = false;
        }

        public override void OnScanPointClick(MeasurementViewModel? measurement)
        {
            base.OnScanPointClick(measurement);

            // A null measurement leaves the previous CustomStation in place.
            if (measurement != null)
                CustomStation = measurement.GlobalStation;
        }

        public override void Draw(OpenGL gl, Point3D cameraOffset)
        {
            base.Draw(gl, cameraOffset);

            var trackInfo = Measurement?.TrackProjectionResult;
            if (trackInfo == null)
                return;

            // The tip lies 0.5 units along the forward direction, negated when reversed. Crossing
            // that direction with the Z axis gives a horizontal perpendicular, and the base
            // corners sit 0.2 units to either side of the centre.
            var direction = (ReverseDirection ? -trackInfo.DirectionForward : +trackInfo.DirectionForward).ScaleToLength(0.5);
            var dirOrtho = Vector3D.CrossProduct(direction, Vector3D.ZAxis).ScaleToLength(0.2);

            // Vertices are expressed relative to cameraOffset, matching the offset passed to the
            // base Draw.
            var center = trackInfo.TrackCenter - cameraOffset;

            var p1 = center + direction;
            var p2 = center + dirOrtho;
            var p3 = center - dirOrtho;

            // A reversed direction draws red at 150; the forward direction draws green at 150.
            var r = (byte)(ReverseDirection ? 150 : 0);
            var g = (byte)(ReverseDirection ? 0 : 150);

            // The same triangle is drawn twice: first as an opaque outline, then as a fill at
            // alpha 127. The polygon mode is left as Filled afterwards.
            gl.LineWidth(1);
            gl.Color(r, g, (byte)0, (byte)255);
            gl.PolygonMode(FaceMode.FrontAndBack, PolygonMode.Lines);

            gl.Begin(BeginMode.Triangles);
            gl.Vertex(p1.X, p1.Y, p1.Z);
            gl.Vertex(p2.X, p2.Y, p2.Z);
            gl.Vertex(p3.X, p3.Y, p3.Z);
            gl.End();

            gl.Color(r, g, (byte)0, (byte)127);
            gl.PolygonMode(FaceMode.FrontAndBack, PolygonMode.Filled);

            gl.Begin(BeginMode.Triangles);
            gl.Vertex(p1.X, p1.Y, p1.Z);
            gl.Vertex(p2.X, p2.Y, p2.Z);
            gl.Vertex(p3.X, p3.Y, p3.Z);
            gl.End();
        }
    }
}
