/*
 * Holds one picked point together with the mouse ray, modifier keys and button that produced it,
 * and draws it as a red three-axis cross centered on the point.
 */
using System;
using System.Windows;
using System.Windows.Input;
using SharpGL;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

namespace Brimeto.Rw.GedoScan2.Ui.Core.ViewModels
{
    public class PickingResultViewModel : ViewModelBase, IOpenGlObject
    {
        /// <summary>
        /// Half the length of each cross arm in coordinate units; it is read on every Draw, so a
        /// change shows on the next draw.
        /// </summary>
        public double HalfLength { get; set; } = 0.100;

        public PickingResultViewModel(SdePickingResult pickingResult)
        {
            if (pickingResult is null)
                throw new ArgumentNullException(nameof(pickingResult));

            MouseRay = pickingResult.MouseRay;
            Point = pickingResult.Point;
            ModifierKeys = pickingResult.ModifierKeys;
            MouseButton = pickingResult.MouseButton;
        }

        /// <summary>
        /// For points built without a picking result; MouseRay is then Line3D.Undefined.
        /// </summary>
        public PickingResultViewModel(Point3D point, ModifierKeys modifierKeys, MouseButton mouseButton)
        {
            MouseRay = Line3D.Undefined;
            Point = point;
            ModifierKeys = modifierKeys;
            MouseButton = mouseButton;
        }


        public Line3D MouseRay { get; }
        public Point3D Point { get; }
        public double X => Point.X;
        public double Y => Point.Y;
        public double Z => Point.Z;
        public ModifierKeys ModifierKeys { get; }
        public MouseButton MouseButton { get; }

        public void Draw(OpenGL gl, Point3D cameraOffset)
        {
            if (gl == null)
            {
                return;
            }

            var picked = Point - cameraOffset;

            gl.LineWidth(1);
            gl.Color(1f, 0f, 0f);
            // Each vertex pair is one segment along X, Y or Z; e.g. a point at (10, 5, 2) with
            // camera offset (10, 5, 0) gives the X arm from (-0.1, 0, 2) to (0.1, 0, 2).
            gl.Begin(SharpGL.Enumerations.BeginMode.Lines);
            gl.Vertex(picked.X - HalfLength, picked.Y, picked.Z);
            gl.Vertex(picked.X + HalfLength, picked.Y, picked.Z);
            gl.Vertex(picked.X, picked.Y - HalfLength, picked.Z);
            gl.Vertex(picked.X, picked.Y + HalfLength, picked.Z);
            gl.Vertex(picked.X, picked.Y, picked.Z - HalfLength);
            gl.Vertex(picked.X, picked.Y, picked.Z + HalfLength);
            gl.End();
        }
    }
}
