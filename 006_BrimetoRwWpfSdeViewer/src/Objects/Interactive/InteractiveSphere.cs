/*
 * Selectable, draggable sphere hit-tested through an axis-aligned cube whose side is the diameter,
 * centered on the sphere. Radius is tracked here; resizing regenerates the triangle vertices from
 * it, and every move, drag or resize rebuilds the cube. Selecting scales it by 1.4 and deselecting
 * scales it by the inverse.
 */
using SharpGL;
using System.Linq;
using System.Windows;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.Wpf.SdeViewer.Objects.Interactive.Behaviour;

namespace Brimeto.Rw.Wpf.SdeViewer.Objects.Interactive
{
	public class InteractiveSphere : OpenGlSphere, IInteractiveOpenGlObject
    {
        private BoundingBox _box;
        private bool _isSelected;

        /// <summary>
        /// Set from the constructor argument and changed only by Resize, which also rebuilds the
        /// drawn vertices.
        /// </summary>
        public double Radius { get; private set; }
        public IDragBehaviour DragBehaviour { get; set; }


        public InteractiveSphere(double radius, Point3D position, System.Windows.Media.Color color) 
            : base(radius, color, position)
        {
            Radius = radius;
            _box = GetBoundingBox(radius, position);
        }

        public InteractiveSphere(double radius, Point3D position, System.Windows.Media.Color color, IDragBehaviour dragBehaviour)
            : this(radius, position, color)
        {
            DragBehaviour = dragBehaviour;
        }

        public bool Selected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    if (value)
                    {
                        // Scaling by 1.4 and then by 1/1.4 restores the radius up to rounding.
                        Resize(1.4);
                    }
                    else
                    {
                        Resize(1/1.4);
                    }
                }
            }
        }

        public bool Draging { get; set; }

        public bool RayTest(Point3D origin, Vector3D ray, out double w)
        {
            return _box.TryGetIntersection(new Line3D(origin, ray), out w);
        }
        public void Drag(OpenGL gl, Point screenPosition, Point3D cameraOffset)
        {
            if(DragBehaviour == null)
            {
                // A free-movement behaviour is created on the first drag and kept afterward.
                this.DragBehaviour = new FreeMovementDragBehaviour();
            }

            // The behaviour receives and returns the center.
            Center = DragBehaviour.Drag(gl, screenPosition, cameraOffset, Center);
            _box = GetBoundingBox(this.Radius, Center);
        }

        public void Move(Vector3D movement)
        {
            Center += movement;
            _box = GetBoundingBox(this.Radius, Center);
        }

        public void Resize(double scale)
        {
            // The scaling is cumulative: radius 1 becomes 1.4 when selected and 1.4/1.4 = 1 when
            // deselected.
            Radius = scale * Radius;
            _vertices = GenerateTriangleVertices(Radius).ToArray();

            _box = GetBoundingBox(this.Radius, Center);
        }

        public Point3D GetPosition()
        {
            return Center;
        }

        private static BoundingBox GetBoundingBox(double radius, Point3D position)
        {
            var axis1 = Vector3D.XAxis * 2 * radius;
            var axis2 = Vector3D.YAxis * 2 * radius;
            var axis3 = Vector3D.ZAxis * 2 * radius;

            // The corner lies half a diagonal below the center: radius 1 at the origin gives
            // corner (-1,-1,-1) and edges of 2.
            var lowerLeftPoint = position - .5 * (axis1 + axis2 + axis3);

            return new BoundingBox(lowerLeftPoint, axis1, axis2, axis3);
        }
    }
}
