/*
 * Draws an orientation gizmo of red, green and blue X, Y and Z axes in an 80-pixel square at the
 * viewport's bottom-right corner. It copies only the rotation part of the current modelview
 * matrix, so the axes turn with the camera but stay centered in the gizmo. The viewport and both
 * matrices are restored afterward.
 */
using SharpGL;
using Brimeto.Rw.Core.VectorMath;
using SharpGL.Enumerations;
using SharpGL.SceneGraph;
using System;

namespace Brimeto.Rw.Wpf.SdeViewer.Objects
{
	public class XyzAxis : IOpenGlObject
	{
        private const double AxisLength = 0.5;

        private const double OriginX = 0;
        private const double OriginY = 0;
        private const double OriginZ = 0;

        private static readonly byte[] Red = [255,0,0];
        private static readonly byte[] Green = [0, 255, 0];
        private static readonly byte[] Blue = [0, 0, 255];
        /// <summary>
        /// The fourth byte is the alpha of the gizmo's XY triangle.
        /// </summary>
        private static readonly byte[] LightGray = [211,211,211,120];

        private float _lineWidth = 3;

        public float LineWidth
        {
            get => _lineWidth;
            set
            {
                // Throws ArgumentOutOfRangeException for zero or negative widths; the default is
                // 3.
                ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(value, 0);
                _lineWidth = value;
            }
        }

        public void Draw(OpenGL gl, Point3D cameraOffset)
        {
            int[] oldViewport = new int[4];
            gl.GetInteger(GetTarget.Viewport, oldViewport);
            // Placed 5 pixels from the bottom and right edges.
            gl.Viewport(oldViewport[2] - 5 - 80, 5, 80, 80);

            gl.MatrixMode(MatrixMode.Projection);
            gl.PushMatrix();
            gl.LoadIdentity();
            // The unit cube around the origin holds axes of length 0.5 in any orientation.
            gl.Ortho(-0.5, .5, -0.5, .5, -1, 1);

            gl.MatrixMode(MatrixMode.Modelview);
            // Read from the scene's current modelview before it is replaced below.
            double[] modelviewMatrix = gl.GetModelViewMatrix().AsRowMajorArray;
            gl.PushMatrix();
            // Keeps elements 0-2, 4-6 and 8-10 and zeroes positions 3, 7, 11 and 12-14, so however
            // the matrix is laid out no translation remains and the gizmo stays centered.
            gl.LoadMatrix(new double[] 
            {
                modelviewMatrix[0], modelviewMatrix[1], modelviewMatrix[2], 0,
                modelviewMatrix[4], modelviewMatrix[5], modelviewMatrix[6], 0,
                modelviewMatrix[8], modelviewMatrix[9], modelviewMatrix[10], 0,
                0,0,0,1
            });
            
            InternalDrawXyzAxis(gl);

            gl.Viewport(oldViewport[0], oldViewport[1], oldViewport[2], oldViewport[3]);
            gl.MatrixMode(MatrixMode.Projection);
            gl.PopMatrix();
            gl.MatrixMode(MatrixMode.Modelview);
            gl.PopMatrix();
        }

        private void InternalDrawXyzAxis(OpenGL gl)
        {
            // Sets the GL line width state, which is not reset afterward.
            gl.LineWidth(this.LineWidth);
            gl.Color(Red[0], Red[1], Red[2]);
            gl.Begin(BeginMode.Lines);
            gl.Vertex(OriginX, OriginY, OriginZ);
            gl.Vertex(OriginX + AxisLength, OriginY, OriginZ);
            gl.End();

            gl.Color(Green[0], Green[1], Green[2]);
            gl.Begin(BeginMode.Lines);
            gl.Vertex(OriginX, OriginY, OriginZ);
            gl.Vertex(OriginX, OriginY + AxisLength, OriginZ);
            gl.End();

            gl.Color(Blue[0], Blue[1], Blue[2]);
            gl.Begin(BeginMode.Lines);
            gl.Vertex(OriginX, OriginY, OriginZ);
            gl.Vertex(OriginX, OriginY, OriginZ + AxisLength);
            gl.End();

            // A translucent triangle between the X and Y axis tips marks the XY plane.
            gl.Color(LightGray[0], LightGray[1], LightGray[2], LightGray[3]);
            gl.Begin(BeginMode.Triangles);
            gl.Vertex(OriginX, OriginY + AxisLength, OriginZ);
            gl.Vertex(OriginX, OriginY, OriginZ);
            gl.Vertex(OriginX + AxisLength, OriginY, OriginZ);
            gl.End();
        }
	}
}
