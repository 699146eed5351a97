/*
 * Draws a small spinning ring in the viewport's bottom-right corner, turned 30 degrees further on
 * each draw so repeated redraws animate it.
 */
using SharpGL;
using SharpGL.Enumerations;
using Brimeto.Rw.Core.VectorMath;
using System;

namespace Brimeto.Rw.Wpf.SdeViewer.Objects
{
	public class WaitCursor : IOpenGlObject
	{
        private float _angle;

        public void Draw(OpenGL gl, Point3D cameraOffset)
        {
            int[] oldViewport = new int[4];
            gl.GetInteger(GetTarget.Viewport, oldViewport);
            // A 12-pixel square, 2 pixels above the bottom edge and 14 pixels left of the right
            // edge; the old viewport is restored at the end.
            gl.Viewport(oldViewport[2] - 2 * 7, 2, 12, 12);

            gl.MatrixMode(MatrixMode.Projection);
            gl.PushMatrix();
            gl.LoadIdentity();
            gl.Ortho(-0.5, 0.5, -0.5, 0.5, -1, 1);

            gl.MatrixMode(MatrixMode.Modelview);
            gl.PushMatrix();
            gl.LoadIdentity();

            WaitCursor.Render(gl, 12, 0.5f, 0.6f, 255, 255, 255, _angle);
            // With 12 segments each one spans 30 degrees, so every draw advances the ring by one
            // segment.
            _angle += 30;

            gl.Viewport(oldViewport[0], oldViewport[1], oldViewport[2], oldViewport[3]);
            gl.MatrixMode(MatrixMode.Projection);
            gl.PopMatrix();
            gl.MatrixMode(MatrixMode.Modelview);
            gl.PopMatrix();
        }

        public static void Render(OpenGL gl, int segments, float radius, float fraction, byte r, byte g, byte b, float angle)
        {
            // Rotates the current matrix without pushing it; the pop at the end of Draw undoes
            // this.
            gl.Rotate(angle, 0, 0, -1);
            gl.PolygonMode(FaceMode.Front, PolygonMode.Filled);
            gl.Begin(BeginMode.QuadStrip);

            for (int c = 0; c < segments; c++)
            {
                // lambda runs from 1 down to 1/segments, so alpha fades from 255 and the strip
                // stops one segment short of closing.
                var lambda = (float)(segments - c) / segments;
                
                var x = radius * Math.Sin(lambda * 2 * Math.PI);
                var z = radius * Math.Cos(lambda * 2 * Math.PI);
                var a = (byte)(lambda * 255);

                gl.Color(r, g, b, a);
                gl.Vertex(fraction * x, fraction * z);
                gl.Vertex(x, z);
            }
            gl.End();
        }
    }
}
