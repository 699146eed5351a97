/*
 * Draws a B-spline as a line strip through its linearization points, shifted by the camera
 * offset, in the object's color and line width (written from its callers in 005).
 */
using Brimeto.Rw.Core.Interpolation.Parametric;
using Brimeto.Rw.Core.VectorMath;
using SharpGL;
using SharpGL.Enumerations;

namespace Brimeto.Rw.Wpf.SdeViewer.Objects
{
	public class PolyLine : SimpleOpenGlObject
	{
		private readonly Point3D[] _points;

		public PolyLine(BSpline line)
		{
			_points = line.ComputeLinearization();
		}

		public override void Draw(OpenGL gl, Point3D cameraOffset)
		{
			gl.LineWidth(LineWidth);
			gl.Color(Color);
			gl.Begin(BeginMode.LineStrip);
			foreach (var point in _points)
			{
				var p = point - cameraOffset;
				gl.Vertex(p.X, p.Y, p.Z);
			}

			gl.End();
		}
	}
}
