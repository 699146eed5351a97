/*
 * Draws a detected checkerboard target as a yellow outline with alternating tinted sections, plus
 * a line to its target points and a confidence label coloured by score. The geometry comes either
 * from a live CheckerBoard2 or from a StoredPointGraphics snapshot. GetStorableCheckerBoard
 * produces such a snapshot in the order the second constructor reads it back, so a board can be
 * saved and redrawn identically. All positions are in world coordinates, and Draw shifts them by
 * the camera offset.
 */
using System;
using SharpGL;
using SharpGL.Enumerations;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.CheckerboardFinder;
using Brimeto.Rw.GedoScan2.IO.CheckerBoard;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

namespace Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.OpenGlObjects;

public class CheckerBoardOpenGl : IOpenGlObject
{
    /// <summary>
    /// Fields: _e1.._e4 are the board corners in loop order, _l1.._l4 are the side midpoints, and
    /// _t1/_t2 are the front and back target points.
    /// </summary>
    private readonly Point3D _center, _e1, _e2, _e3, _e4, _l1, _l2, _l3, _l4, _t1, _t2;
    private readonly float _confidence;
    private readonly string _confidenceText;
    private readonly Point3D _confidenceLocation;

    public CheckerBoardOpenGl(CheckerBoard2 board)
    {
        if (board == null)
        {
            throw new ArgumentNullException(nameof(board));
        }

        // calculate checkerboard corner and line marker (center) positions
        Vector3D v1 = default, v2 = default;
        // The board outline is built as center ± v1 ± v2, so v1 and v2 reach from the center to
        // the middle of two adjacent sides. With center at the origin, v1=(1,0,0) and v2=(0,1,0),
        // the corners are e1=(1,1,0), e2=(-1,1,0), e3=(-1,-1,0) and e4=(1,-1,0). That order walks
        // around the rectangle, which the LineLoop in Draw depends on.
        board.GetBoardVectors(out v1, out v2);
        var center = board.BoardCenter;
        _center = center;
        _l1 = center + v1;
        _l2 = center + v2;
        _l3 = center - v1;
        _l4 = center - v2;
        _e1 = center + v1 + v2;
        _e2 = center - v1 + v2;
        _e3 = center - v1 - v2;
        _e4 = center + v1 - v2;

        // calculate checkerboard triangle markers in front of and behind the board
        _t1 = board.Target;
        // The back point lies behind the board centre, offset against the normal by the target
        // thickness.
        _t2 = board.BoardCenter - board.Normal.ScaleToLength(board.TargetThickness);

        _confidence = (float)board.Correspondence;
        // The score is shown as a whole percentage. For example, a correspondence of 0.853 gives
        // "85%".
        _confidenceText = $"{board.Correspondence * 100:F0}%";
        // The label sits one v1 beyond the edge in the v1 direction, level with corner e1, so it
        // is drawn outside the board.
        _confidenceLocation = center + (2 * v1) + (1 * v2);
    }

    /// <summary>
    /// Restores a previously stored board. Edges and InnerLinePoints must each hold at least four
    /// points, in the order GetStorableCheckerBoard writes them.
    /// </summary>
    public CheckerBoardOpenGl(StoredPointGraphics checkerBoard)
    {
        if (checkerBoard == null)
        {
            throw new ArgumentNullException(nameof(checkerBoard));
        }

        _center = checkerBoard.Center;
        _t1 = checkerBoard.TargetFront;
        _t2 = checkerBoard.TargetBack;
        _e1 = checkerBoard.Edges[0];
        _e2 = checkerBoard.Edges[1];
        _e3 = checkerBoard.Edges[2];
        _e4 = checkerBoard.Edges[3];
        _l1 = checkerBoard.InnerLinePoints[0];
        _l2 = checkerBoard.InnerLinePoints[1];
        _l3 = checkerBoard.InnerLinePoints[2];
        _l4 = checkerBoard.InnerLinePoints[3];
        _confidence = checkerBoard.Confidence;
        _confidenceLocation = checkerBoard.ConfidenceLocation;
        _confidenceText = checkerBoard.ConfidenceText;
    }

    /// <summary>
    /// Distance between adjacent corners e1 and e2. For a board built from vectors, that is twice
    /// the length of v1.
    /// </summary>
    public double EdgeLength =>
        Point3D.Distance(_e1, _e2);

    public void Draw(OpenGL? gl, Point3D cameraOffset)
    {
        if (gl == null)
        {
            return;
        }

        gl.PolygonMode(FaceMode.FrontAndBack, PolygonMode.Filled);
        gl.LineWidth(2f);
        // Every vertex is shifted into camera-relative coordinates before drawing.
        var center = _center - cameraOffset;
        var t1 = _t1 - cameraOffset;
        var t2 = _t2 - cameraOffset;
        var e1 = _e1 - cameraOffset;
        var e2 = _e2 - cameraOffset;
        var e3 = _e3 - cameraOffset;
        var e4 = _e4 - cameraOffset;
        var l1 = _l1 - cameraOffset;
        var l2 = _l2 - cameraOffset;
        var l3 = _l3 - cameraOffset;
        var l4 = _l4 - cameraOffset;

        // Linien
        BrimetoYellow(gl, 255);
        // A single polyline runs from the front target point to the back point and then to the
        // board centre.
        gl.Begin(BeginMode.LineStrip);
        gl.Vertex(t1);
        gl.Vertex(t2);
        gl.Vertex(center);
        gl.End();

        BrimetoYellow(gl, 255);
        gl.Begin(BeginMode.LineLoop);
        gl.Vertex(e1);
        gl.Vertex(e2);
        gl.Vertex(e3);
        gl.Vertex(e4);
        gl.End();

        // Two crossing lines join opposite side midpoints and divide the board into four sections.
        gl.Begin(BeginMode.Lines);
        gl.Vertex(l1);
        gl.Vertex(l3);
        gl.Vertex(l2);
        gl.Vertex(l4);
        gl.End();

        // Sektionen
        BrimetoYellow(gl, 50);
        // The yellow sections use alpha 50 so the scan stays visible through them. The blue set
        // below covers the alternating sections in the same way.
        gl.Begin(BeginMode.Quads);
        gl.Vertex(center);
        gl.Vertex(l1);
        gl.Vertex(e1);

        gl.Vertex(l2);
        gl.Vertex(center);
        gl.Vertex(l3);

        gl.Vertex(e3);
        gl.Vertex(l4);
        gl.Vertex(center);

        gl.End();

        BrimetoBlue(gl, 50);

        gl.Begin(BeginMode.Quads);
        gl.Vertex(center);
        gl.Vertex(l2);
        gl.Vertex(e2);

        gl.Vertex(l3);
        gl.Vertex(center);
        gl.Vertex(l4);

        gl.Vertex(e4);
        gl.Vertex(l1);
        gl.Vertex(center);

        gl.End();

        // The thresholds are strict. A confidence of exactly 0.8 is drawn yellow, and exactly 0.6
        // is drawn red.
        if (_confidence > .8f)
        {
            gl.Color(0f, 1f, 0f);
        }
        else if (_confidence > .6f)
        {
            gl.Color(1f, 1f, 0f);
        }
        else
        {
            gl.Color(1f, 0f, 0f);
        }

        new OpenGl3DMarker(_confidenceLocation, _confidenceText, .2, -1, "Arial", 2f).Draw(gl, cameraOffset);
    }

    /// <summary>
    /// Byte RGBA colour. Alpha 255 is opaque. A null gl is ignored.
    /// </summary>
    public static void BrimetoYellow(OpenGL? gl, byte alpha)
    {
        gl?.Color((byte)255, (byte)190, (byte)0, alpha);
    }

    internal static void BrimetoBlue(OpenGL? gl, byte alpha)
    {
        gl?.Color((byte)0, (byte)67, (byte)123, alpha);
    }

    /// <summary>
    /// The argument order mirrors the fields that the StoredPointGraphics constructor overload
    /// reads.
    /// </summary>
    public StoredPointGraphics GetStorableCheckerBoard() => new StoredPointGraphics(
        _center,
        new[] { _e1, _e2, _e3, _e4 },
        new[] { _l1, _l2, _l3, _l4 },
        _t1,
        _t2,
        _confidence,
        _confidenceText,
        _confidenceLocation);
}
