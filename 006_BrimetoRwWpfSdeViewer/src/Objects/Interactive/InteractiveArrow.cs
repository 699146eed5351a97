/*
 * Selectable, draggable arrow with a box hit volume matching its length and outer diameter. Moves
 * and resizes change TailPoint and the sizes, push them to the base geometry with Update and
 * rebuild the box, so ray tests use the current shape. Selecting enlarges it by 1.2 and
 * deselecting shrinks it by the inverse.
 */
using System.Windows;
using SharpGL;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.Wpf.SdeViewer.Objects.Interactive.Behaviour;

namespace Brimeto.Rw.Wpf.SdeViewer.Objects.Interactive
{
	public class InteractiveArrow : CylinderArrow3D, IInteractiveOpenGlObject
    {
        private BoundingBox _boundingBox;
        private bool _isSelected;

        public InteractiveArrow(double tailLength, double headLength, double innerRadius, double outerRadius, int slices, Point3D tailPoint, Vector3D direction) 
            : base(tailLength, headLength, innerRadius, outerRadius, slices, tailPoint, direction)
        {
            TailPoint = tailPoint;
            // Stored normalized, so the length calculations below treat Direction as a unit
            // vector.
            Direction = direction.Normalize();

            _boundingBox = GetBoundingBox();
        }

        public InteractiveArrow(double tailLength, double headLength, double innerRadius, double outerRadius, int slices, Point3D tailPoint, Vector3D direction, IDragBehaviour dragBehaviour) 
            : this(tailLength, headLength, innerRadius, outerRadius, slices, tailPoint, direction)
        {
            DragBehaviour = dragBehaviour;
        }

        public IDragBehaviour DragBehaviour { get; set; }

        public Point3D TailPoint { get; private set; }
        
        public Vector3D Direction { get; }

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
                        // Paired with 1/1.2 on deselect, so a select and deselect pair gets back
                        // the original size.
                        Resize(1.2);
                    }
                    else
                    {
                        Resize(1/1.2);
                    }
                    _boundingBox = GetBoundingBox();
                    Update(TailPoint,Direction);
                }
            }
        }

        public bool Draging { get; set; }

        public bool RayTest(Point3D origin, Vector3D ray, out double w)
        {
            return _boundingBox.TryGetIntersection(new Line3D(origin, ray), out w);
        }
        
        public void Drag(OpenGL gl, Point screenPosition, Point3D cameraOffset)
        {
            // A free-movement behaviour is created on the first drag and kept afterward.
            if(DragBehaviour == null)
            {
                DragBehaviour = new FreeMovementDragBehaviour();
            }

            var oldPosition = GetPosition();
            var newPosition = DragBehaviour.Drag(gl, screenPosition, cameraOffset, GetPosition());

            // The behaviour maps the arrow's midpoint to a new point, and the arrow is moved by
            // the difference.
            Move(new Vector3D(oldPosition, newPosition));
        }

        public void Move(Vector3D movement)
        {
            this.TailPoint += movement;
            Update(TailPoint, Direction);
            _boundingBox = GetBoundingBox();
        }

        public void Resize(double scale)
        {
            // Zero or negative scales are ignored.
            if (scale <= 0)
                return;

            // Both branches shift TailPoint by 0.5*(scale-1)*L along Direction, where L is the
            // length before scaling: with L 10 and scale 1.2 the tail moves 1 forward, and the
            // later 1/1.2 step moves it 0.5*(-1/6)*12 = -1, back to its start.
            if(scale > 1)
            {
                TailPoint -= .5 * (1 - scale) * Direction * ( TailLength + HeadLength);
            }
            else
            {
                TailPoint += .5 * (scale - 1) * Direction * ( TailLength + HeadLength);
            }

            this.HeadLength *= scale;
            this.TailLength *= scale;

            this.InnerRadius *= scale;
            this.OuterRadius *= scale;

            Update(TailPoint, Direction);
            _boundingBox = GetBoundingBox();
        }

        public Point3D GetPosition()
        {
            // Midpoint of the arrow: a tail at the origin, direction +Z, tail length 6 and head
            // length 2 give (0,0,4).
            return TailPoint + Direction * ( HeadLength + TailLength) / 2;
        }

        private BoundingBox GetBoundingBox()
        {
            var axis1 = Direction.CrossProduct(Vector3D.ZAxis); //arbitrary vector on the xy plane, perpendicular to the arrow
            // A direction along ±Z makes the cross product vanish, so the X axis is used instead.
            if(axis1.Length() < 1e-5)
            {
                axis1 = Direction.CrossProduct(Vector3D.XAxis);//direction is parallel to the z axis
            }

            axis1 = axis1.Normalize() * 2 * OuterRadius; // we multiply it by its diameter 
            // Perpendicular to both Direction and axis1, giving the box a square cross-section one
            // diameter wide.
            var axis2 = (Direction.CrossProduct(axis1)).Normalize() * 2 * OuterRadius;
            var axis3 = Direction.Normalize() * (TailLength + HeadLength); //and the normalized directon to get cube

            // Centers the cross-section on the arrow's axis at the tail; the box then extends the
            // full length along Direction.
            var lowerLeftPoint = TailPoint - (axis1 + axis2) / 2;

            return new BoundingBox(lowerLeftPoint, axis1, axis2, axis3);
        }
    }
}
