/*
 * Selectable, draggable box whose hit volume uses the same corner and edges as the drawn box.
 * Every change to Origin or the edges rebuilds that volume, so ray tests follow the shape.
 */
using SharpGL;
using System.Windows.Media;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.Wpf.SdeViewer.Objects.Interactive.Behaviour;

namespace Brimeto.Rw.Wpf.SdeViewer.Objects.Interactive
{
	public class InteractiveBox : Box3D, IInteractiveOpenGlObject
    {
        private BoundingBox _boundingBox;
        private bool _isSelected;

        public InteractiveBox(Point3D origin, Vector3D axis1, Vector3D axis2, Vector3D axis3, Color color) 
            : base(origin, axis1, axis2, axis3, color)
        {
            _boundingBox = new BoundingBox(origin, axis1, axis2, axis3);
        }

        public InteractiveBox(Point3D origin, Vector3D axis1, Vector3D axis2, Vector3D axis3, Color color, IDragBehaviour dragBehaviour) 
            : this(origin, axis1, axis2, axis3, color)
        {
            DragBehaviour = dragBehaviour;
        }

        public IDragBehaviour DragBehaviour { get; set; }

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
                        // Paired with 1/1.2 on deselect, which restores Origin and the edges up to
                        // rounding.
                        Resize(1.2);
                    }
                    else
                    {
                        Resize(1/1.2);
                    }
                }
            }
        }

        public bool Draging { get; set; }

        public bool RayTest(Point3D origin, Vector3D ray, out double w)
        {
            return _boundingBox.TryGetIntersection(new Line3D(origin, ray), out w);
        }

        public void Drag(OpenGL gl, System.Windows.Point screenPosition, Point3D cameraOffset)
        {
            if(this.DragBehaviour == null)
            {
                // A free-movement behaviour is created on the first drag and kept afterward.
                this.DragBehaviour = new FreeMovementDragBehaviour();
            }

            // Unlike GetPosition, the behaviour receives and returns the corner Origin, not the
            // center.
            Origin = DragBehaviour.Drag(gl, screenPosition, cameraOffset, Origin);
            _boundingBox = new BoundingBox(Origin, Axis1, Axis2, Axis3);
        }

        public void Move(Vector3D movement)
        {
            Origin += movement;
            _boundingBox = new BoundingBox(Origin, Axis1, Axis2, Axis3);
        }

        public Point3D GetPosition()
        {
            // Center of the box: the corner plus half of the three edges summed.
            return Origin + .5 * (Axis1 + Axis2 + Axis3);
        }

        public void Resize(double factor)
        {
            // Both branches move Origin by -(factor-1)/4 of the summed edges, taken before
            // scaling: edges of 4 along each axis and factor 1.2 move Origin by -0.2 per
            // coordinate and make the edges 4.8, and factor 1/1.2 then moves it +0.2 back.
            if(factor > 1)
            {
                Origin -= (factor - 1) * 1 / 4 * ( Axis1 + Axis2 + Axis3 );
            }
            else
            {
                Origin += (1 - factor) * 1 / 4 * ( Axis1 + Axis2 + Axis3);
            }

            this.Axis1 *= factor;
            this.Axis2 *= factor;
            this.Axis3 *= factor;

            _boundingBox = new BoundingBox(Origin, Axis1, Axis2, Axis3);
        }
    }
}
