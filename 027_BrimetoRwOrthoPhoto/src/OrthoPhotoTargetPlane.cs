/*
 * Describes the plane an orthophoto is projected onto, as a point on it and two directions; the
 * rectification tool receives these as its target.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.OrthoPhoto
{
    public sealed class OrthoPhotoTargetPlane
    {
        public OrthoPhotoTargetPlane(
            Point3D position, 
            Vector3D directionForward, 
            Vector3D directionUpwards
        )
        {
            // The directions are stored as given, without normalization or a perpendicularity
            // check.
            Position = position;
            DirectionForward = directionForward;
            DirectionUpwards = directionUpwards;
        }

        public Point3D Position { get; }

        public Vector3D DirectionForward { get; }

        public Vector3D DirectionUpwards { get; }

        public override string ToString()
            => String.Format(
                NumberFormatInfo.InvariantInfo, 
                "target {0} dir {1} up {2}", 
                Position, DirectionForward, DirectionUpwards
            );
    }
}
