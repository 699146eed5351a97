/*
 * Base for drawable scene objects that share a color and a positive line width, leaving the
 * drawing itself to subclasses.
 */
using System;
using Brimeto.Rw.Core.VectorMath;
using SharpGL;
using System.Windows.Media;

namespace Brimeto.Rw.Wpf.SdeViewer.Objects
{
	public abstract class SimpleOpenGlObject : IOpenGlObject
	{
		public float LineWidth
		{
			get => this._lineWidth;
			set
			{
				// Widths of zero or less are rejected.
				if (value <= 0) throw new ArgumentException();
				this._lineWidth = value;
			}
		}

		public Color Color { get; set; }

		public abstract void Draw(OpenGL gl, Point3D cameraOffset);

		private float _lineWidth = 1;
	}
}
