/*
 * Turns an estimated track into coloured samples and draws them each frame, together with the rail
 * profiles of the current detection result. UpdateTrack samples the track green up to the last
 * data knot, adds one yellow sample at the prediction knot, then adds red samples one local
 * station apart that fade out over about 15 stations. The whole array is swapped into a volatile
 * field, so Draw only ever sees a complete set. Draw renders three line strips from it: left inner
 * edge, centre and right inner edge. It then draws both rail profiles coloured by confidence and,
 * above the track, either the confidence percentage or an animated wait cursor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SharpGL;
using Brimeto.Rw.Core.PatternMatching.Objects;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.RailDetection;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector;

/// <summary>
/// Stellt das aktuell erkannte Gleis im Photogrammetriefenster dar.
/// </summary>
internal class TrackDetectorOpenGlObject : IOpenGlObject
{
    /// <summary>
    /// Source of the busy flag, detection result and rail settings, which are read anew on every
    /// Draw.
    /// </summary>
    private readonly TrackDetectorTool _tool;

    /// <summary>
    /// Counts Draw calls and drives the wait cursor animation.
    /// </summary>
    private int _openGlRenderCount;

    /// <summary>
    /// Always replaced as a whole and never changed in place, so a reader that loads it once works
    /// on a consistent array.
    /// </summary>
    private volatile ColoredTrackInfo[] _trackData;

    public TrackDetectorOpenGlObject(TrackDetectorTool tool)
    {
        _tool = tool;

        // Starts empty, so Draw skips the track lines until the first update.
        _trackData = new ColoredTrackInfo[0];
    }

    internal bool IsBusy => _tool.IsBusy;

    internal DetectionResult DetectionResult => _tool.DetectionResult;

    internal RailGeometry RailGeometry => _tool.Settings.RailGeometry;

    internal VisibleRailPart VisibleRailPart => _tool.Settings.VisiblePart;

    public void Reset()
    {
        _trackData = new ColoredTrackInfo[0];
    }

    internal void UpdateTrack(BSplineTrack estimatedTrack, double lastDataKnot, double predictionKnot)
    {
        // With no estimate, the drawn track is cleared instead of keeping a stale one.
        if (estimatedTrack == null)
        {
            Reset();
            return;
        }

        var localTrack = estimatedTrack.LocalTrack;
        var knotValues = localTrack.ComputeLinearizedKnotValues(LinearizationMode.EquidistantByKnot);
        var newData = new List<ColoredTrackInfo>(knotValues.Length);

        foreach (var t in knotValues)
        {
            // Knots before the last data knot become green samples. The first knot at or past it
            // is replaced by a sample exactly at lastDataKnot, so the green part ends at the last
            // data point. If every knot lies before it, no such closing sample is added.
            if (t < lastDataKnot)
            {
                newData.Add(CreateGreenInfo(localTrack, t));
            }
            else
            {
                newData.Add(CreateGreenInfo(localTrack, lastDataKnot));
                break;
            }
        }

        var yellowInfo = CreateYellowInfo(localTrack, predictionKnot);
        newData.Add(yellowInfo);

        var localStation = yellowInfo.TrackInfo.LocalStation;
        // Adds one red sample per local station unit after the yellow point, for example stations
        // 11, 12 and so on when the yellow point is at 10.
        for (var localChainage = localStation + 1; localChainage < estimatedTrack.LocalEndStation; localChainage++)
        {
            newData.Add(CreateFadingRedInfo(localTrack, yellowInfo.TrackInfo, localChainage));
        }

        // Fülle bis ans Ende mit roten Streckenstücken, zuletzt mit einem vollständig durchsichtigen Objekt (Alpha Wert = 0)
        newData.Add(CreateFadingRedInfo(localTrack, yellowInfo.TrackInfo, estimatedTrack.LocalEndStation));

        // Samples whose alpha has reached 0 are dropped, so the red strip ends at the last visible
        // sample.
        _trackData = newData.Where(w => w.Alpha > 0).ToArray();
    }

    private static ColoredTrackInfo CreateGreenInfo(LocalBSplineTrack estimatedTrack, double t)
    {
        return new ColoredTrackInfo(estimatedTrack.EvaluateAtParametric(t), 0, 1, 0);
    }

    private static ColoredTrackInfo CreateYellowInfo(LocalBSplineTrack estimatedTrack, double t)
    {
        return new ColoredTrackInfo(estimatedTrack.EvaluateAtParametric(t), 1, 1, 0);
    }

    private static ColoredTrackInfo CreateFadingRedInfo(LocalBSplineTrack track, ILocalTrackInfo predictionInfo, double localChainage)
    {
        var info = track.EvaluateAtLocalStation(localChainage);

        var deltaLongitudinal = localChainage - predictionInfo.LocalStation;
        // Worked values: 1 station past the prediction gives 14/16 = 0.875, 8 gives 7/16 ≈ 0.44,
        // and 15 or more gives 0 or less.
        var fading = (15 - (float)deltaLongitudinal) / 16;  // Bei Distanz zur letzten Prediction fade von 1 auf 0 ein
        // Keeps alpha in 0..1. Anything 15 or more stations away becomes 0 and is filtered out in
        // UpdateTrack.
        fading = Math.Min(Math.Max(0, fading), 1);
        return new ColoredTrackInfo(info, 1, 0, 0, fading);
    }

    public void Draw(OpenGL gl, Point3D cameraOffset)
    {
        _openGlRenderCount = ++_openGlRenderCount;
        // Incrementing int.MaxValue wraps to a negative value by default, so the counter restarts
        // at 0 and the modulo in the wait cursor stays non-negative.
        if (_openGlRenderCount < 0)
        {
            _openGlRenderCount = 0;
        }

        DrawEstimatedTrack(gl, cameraOffset, _trackData);
        DrawRailsAndPredictionQuality(gl, cameraOffset, RailGeometry, VisibleRailPart, DetectionResult, IsBusy, _openGlRenderCount);
    }

    private static void DrawEstimatedTrack(OpenGL gl, Point3D cameraOffset, ColoredTrackInfo[] trackInfos)
    {
        if (trackInfos == null || trackInfos.Length == 0)
        {
            return;
        }

        gl.LineWidth(1);
        gl.PolygonMode(OpenGL.GL_FRONT_AND_BACK, OpenGL.GL_LINE);

        // Three separate strips are needed because one strip would join the end of one rail to the
        // start of the next line.
        gl.Begin(OpenGL.GL_LINE_STRIP);
        foreach (var info in trackInfos)
        {
            info.LeftVertex(gl, cameraOffset);
        }
        gl.End();

        gl.Begin(OpenGL.GL_LINE_STRIP);
        foreach (var info in trackInfos)
        {
            info.CenterVertex(gl, cameraOffset);
        }
        gl.End();

        gl.Begin(OpenGL.GL_LINE_STRIP);
        foreach (var info in trackInfos)
        {
            info.RightVertex(gl, cameraOffset);
        }
        gl.End();
    }

    private static void DrawRailsAndPredictionQuality(OpenGL gl,
                                                      Point3D cameraOffset,
                                                      RailGeometry rails,
                                                      VisibleRailPart visibleRailSide,
                                                      DetectionResult dr,
                                                      bool isBusy,
                                                      int renderCount)
    {
        if (rails == null)
        {
            return; // no rail profile available
        }

        var trackData = dr?.LocalTrackData;
        if (trackData == null)
        {
            return; // not track available
        }

        // The camera offset is subtracted here once, because the rail vertices below are built
        // from this shifted centre.
        var trackCenter = trackData.TrackCenter - cameraOffset;
        var halfGauge = trackData.Gauge / 2;
        var railCoordinateSystem = trackData.CoordinateSystem;
        // The rail profile origins lie half a gauge to either side of the centre along Axis1.
        var originLeft = trackCenter - halfGauge * railCoordinateSystem.Axis1;
        var originRight = trackCenter + halfGauge * railCoordinateSystem.Axis1;

        // Zeichne die Schiene nur sparsam, um die Anzeige performant zu halten
        var leftRailPoints = rails.GetHalfOfLeftRail(visibleRailSide);
        var rightRailPoints = rails.GetHalfOfRightRail(visibleRailSide);
        // Keeps indices 0, 5, 10 and so on, which is one point in five.
        bool RailPointFilter(Point2D p, int i) => (i % 5 == 0);  // In the following we are using the indexed variants of Where() to filter rail points

        // Zeichne Schienen
        gl.LineWidth(1);
        gl.PolygonMode(OpenGL.GL_FRONT_AND_BACK, OpenGL.GL_LINE);

        var qualitiy = Math.Max(0, dr.Confidence); // Confidence can be negative, which shouldn't stop drawing
        // With the colour (1 - q, q, 0), a quality of 1 is pure green, 0.5 is (0.5, 0.5, 0) and 0
        // is red.
        gl.Color(1 - qualitiy, qualitiy, 0, 0.75); // Rot wenn ungültiges Ergebnis
        gl.Begin(OpenGL.GL_LINE_STRIP);
        foreach (var point2D in leftRailPoints.Where(RailPointFilter))
        {
            // The profile X runs across the track along Axis1, and the profile Y runs along Axis3.
            var p3D = originLeft + point2D.X * railCoordinateSystem.Axis1 + point2D.Y * railCoordinateSystem.Axis3;
            gl.Vertex(p3D); // Schiene
        }

        gl.End();
        gl.Begin(OpenGL.GL_LINE_STRIP);
        foreach (var point2D in rightRailPoints.Where(RailPointFilter))
        {
            var p3D = originRight + point2D.X * railCoordinateSystem.Axis1 + point2D.Y * railCoordinateSystem.Axis3;
            gl.Vertex(p3D); // Schiene
        }

        gl.End();
        // Without a positive confidence and with no detection running, no label is drawn.
        if (qualitiy <= 0 && !isBusy)
        {
            return;
        }

        gl.PushMatrix();
        gl.PolygonMode(OpenGL.GL_FRONT_AND_BACK, OpenGL.GL_FILL);
        // The label sits 0.3 above the track centre.
        gl.Translate(trackCenter.X, trackCenter.Y, trackCenter.Z + 0.3);
        // Turns the label about Z to follow the horizontal heading of Axis2, converting radians to
        // degrees. The next rotation stands it upright.
        gl.Rotate(-railCoordinateSystem.Axis2.HorizontalAngle() * 180 / Math.PI, 0, 0, 1);
        gl.Rotate(90, 1, 0, 0);
        gl.Scale(0.2, 0.2, 0.2);
        if (isBusy)
        {
            // The delay cycles through 0, 30 and so on up to 330, repeating every 12 frames.
            var delay = 30 * (renderCount % 12); // 30fps x 12
            WaitCursor.Render(gl, 20, 1.0f, 0.60f, 0, 63, 135, delay);
        }
        else
        {
            // For example, a quality of 0.873 gives "87%".
            var confidenceText = $"{(qualitiy * 100):F0}%";
            // Shifts left by a quarter unit per character, so "87%" moves by 0.75.
            gl.Translate(-confidenceText.Length / 4f, -0.25, 0); // Bild im 3D Fenster zentrieren (Schriftzug zentriert)
            gl.DrawText3D("Consolas", 1f, 0f, 0.01f, confidenceText);
        }

        gl.PopMatrix();
    }

    /// <summary>
    /// Holds one immutable track sample with its RGBA colour. Each vertex call sets its own colour
    /// first, so colours change from sample to sample along a strip.
    /// </summary>
    internal sealed class ColoredTrackInfo
    {
        public ColoredTrackInfo(ILocalTrackInfo trackInfo, float r, float g, float b, float alpha = 1.0f)
        {
            TrackInfo = trackInfo;
            R = Clamp(r);
            G = Clamp(g);
            B = Clamp(b);
            Alpha = Clamp(alpha);
        }

        public ILocalTrackInfo TrackInfo { get; }

        public float R { get; }

        public float G { get; }

        public float B { get; }

        public float Alpha { get; }

        /// <summary>
        /// Limits each component to 0..1, so out-of-range inputs cannot reach gl.Color.
        /// </summary>
        private float Clamp(float v) => (v < 0) ? 0 : ((v > 1) ? 1 : v);

        public void LeftVertex(OpenGL gl, Point3D cameraOffset)
        {
            ApplyColor(gl);
            var p = TrackInfo.LeftRailAtInnerEdge;
            gl.Vertex(p, cameraOffset);
        }

        public void CenterVertex(OpenGL gl, Point3D cameraOffset)
        {
            ApplyColor(gl);
            var p = TrackInfo.TrackCenter;
            gl.Vertex(p, cameraOffset);
        }

        public void RightVertex(OpenGL gl, Point3D cameraOffset)
        {
            ApplyColor(gl);
            var p = TrackInfo.RightRailAtInnerEdge;
            gl.Vertex(p, cameraOffset);
        }

        public override string ToString()
        {
            // Prints the station with three decimals, each colour channel as a 0–255 byte value
            // and alpha as a whole percentage.
            return string.Format(NumberFormatInfo.InvariantInfo, "{0:F3}m RGB[{1:000} {2:000}, {3:000}] alpha {4:P0}", TrackInfo.LocalStation, (byte)(R * 255), (byte)(G * 255), (byte)(B * 255), Alpha);
        }

        private void ApplyColor(OpenGL gl)
        {
            gl.Color(R, G, B, Alpha);
        }
    }
}
