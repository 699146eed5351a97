/*
 * Draws an oriented box given by an origin corner and three edge vectors, shifted by the camera
 * offset, in the current line width and color. With Fill false it first outlines the twelve edges
 * and switches polygon mode to lines, so the faces drawn afterwards also show as outlines. With
 * Fill true the faces use whatever polygon mode GL is already in.
 */
using System.Globalization;
using System.Windows.Media;
using SharpGL;
using SharpGL.Enumerations;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Wpf.SdeViewer.Objects
{
	public class Box3D : SimpleOpenGlObject
	{
		protected Point3D Origin;

		public Vector3D Axis1 { get; protected set; }

		public Vector3D Axis2 { get; protected set; }

		public Vector3D Axis3 { get; protected set; }

		/// <summary>
		/// Gets or sets a value indicating whether Fill.
		/// </summary>
		public bool Fill { get; set; }

		public Box3D(Point3D origin, Vector3D axis1, Vector3D axis2, Vector3D axis3, Color color)
		{
			Origin = origin;
			Axis1 = axis1;
			Axis2 = axis2;
			Axis3 = axis3;
			Color = color;

			Fill = false;
		}

		public Box3D(OrientedBoundingBox3D obb, Color color) : this(obb.Origin, obb.Axis1, obb.Axis2, obb.Axis3, color)
		{ }

		public override void Draw(OpenGL gl, Point3D cameraOffset)
		{
			if (!Fill)
				DrawLines(gl, cameraOffset);
			
			gl.LineWidth(LineWidth);
			gl.Color(Color);

			// a is the shifted origin, b and c are the corners along Axis1 and Axis2, and d is the
			// base corner opposite a. Adding Axis3 gives the top corners.
			var a = Origin - cameraOffset;
			var b = a + Axis1;
			var c = a + Axis2;
			var d = a + Axis1 + Axis2;

			// This strip wraps the four faces that run along Axis1: the side at a, the top, the
			// side at c, then the base. It closes by repeating a and b.
			gl.Begin(BeginMode.QuadStrip);
			gl.Vertex(a);
			gl.Vertex(b);
			gl.Vertex(a + Axis3);
			gl.Vertex(b + Axis3);
			gl.Vertex(c + Axis3);
			gl.Vertex(d + Axis3);
			gl.Vertex(c);
			gl.Vertex(d);
			gl.Vertex(a);
			gl.Vertex(b);
			gl.End();

			// The two end caps spanned by Axis2 and Axis3, one at a and one at b, complete the six
			// faces.
			gl.Begin(BeginMode.Quads);
			gl.Vertex(a);
			gl.Vertex(c);
			gl.Vertex(c + Axis3);
			gl.Vertex(a + Axis3);
			gl.Vertex(b);
			gl.Vertex(d);
			gl.Vertex(d + Axis3);
			gl.Vertex(b + Axis3);
			gl.End();
		}

		private void DrawLines(OpenGL gl, Point3D cameraOffset)
		{
			gl.PolygonMode(FaceMode.FrontAndBack, PolygonMode.Lines);
			gl.LineWidth(LineWidth);
			gl.Color(Color);

			var a = Origin - cameraOffset;
			var b = a + Axis1;
			var c = a + Axis2;
			var d = a + Axis1 + Axis2;

			// Draws the base rectangle, then the top rectangle, then the four edges joining them.
			gl.Begin(BeginMode.LineLoop);
			gl.Vertex(a);
			gl.Vertex(b);
			gl.Vertex(d);
			gl.Vertex(c);
			gl.End();

			gl.Begin(BeginMode.LineLoop);
			gl.Vertex(a + Axis3);
			gl.Vertex(b + Axis3);
			gl.Vertex(d + Axis3);
			gl.Vertex(c + Axis3);
			gl.End();

			gl.Begin(BeginMode.Lines);
			gl.Vertex(a);
			gl.Vertex(a + Axis3);
			gl.Vertex(b);
			gl.Vertex(b + Axis3);
			gl.Vertex(d);
			gl.Vertex(d + Axis3);
			gl.Vertex(c);
			gl.Vertex(c + Axis3);
			gl.End();
		}

		public override string ToString() =>
			string.Format(CultureInfo.InvariantCulture, "Origin={0} axis1={1} axis2={2} axis3={3}", Origin, Axis1, Axis2, Axis3);
	}
}
