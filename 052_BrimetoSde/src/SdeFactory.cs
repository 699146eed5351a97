/*
 * Builds FilterByBox instances from an oriented bounding box, from vector-math points and vectors,
 * or from raw three-element arrays. Every overload ends by copying its inputs into the Ext point
 * and vector types and calling the FilterByBox constructor; the OrientedBoundingBox3D overload
 * delegates to the vector overload.
 */
using System;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Sde
{
    public static class SdeFactory
    {
        public static FilterByBox CreateFilterByBox(OrientedBoundingBox3D obb)
        {
            ArgumentNullException.ThrowIfNull(obb);

            // A box with volume zero or less is rejected here; the other two overloads perform no
            // volume check and pass such boxes through.
            if (obb.Volume <= 0)
                throw new ArgumentException(obb.ToString());

            return CreateFilterByBox(
                obb.Origin, obb.Axis1, obb.Axis2, obb.Axis3);
        }

        public static FilterByBox CreateFilterByBox(Rw.Core.VectorMath.Point3D origin,
                                                    Rw.Core.VectorMath.Vector3D axis1,
                                                    Rw.Core.VectorMath.Vector3D axis2,
                                                    Rw.Core.VectorMath.Vector3D axis3)
        {
            // Only the X, Y, Z components are copied from the Rw.Core types into the Ext types;
            // nothing is normalized or validated.
            var o = new Ext.Point3D(origin.X, origin.Y, origin.Z);
            var a = new Ext.Vector3D(axis1.X, axis1.Y, axis1.Z);
            var b = new Ext.Vector3D(axis2.X, axis2.Y, axis2.Z);
            var c = new Ext.Vector3D(axis3.X, axis3.Y, axis3.Z);
            return new FilterByBox(o, a, b, c);
        }

        public static FilterByBox CreateFilterByBox(double[] origin,
                                                    double[] axis1,
                                                    double[] axis2,
                                                    double[] axis3)
        {
            // Each array must be non-null with exactly three entries, read as X, Y, Z; the
            // messages name the three axes axisX, axisY and axisZ in order.
            if (origin == null || origin.Length != 3)
                throw new ArgumentException("invalid origin");
            if (axis1 == null || axis1.Length != 3)
                throw new ArgumentException("invalid axisX");
            if (axis2 == null || axis2.Length != 3)
                throw new ArgumentException("invalid axisY");
            if (axis3 == null || axis3.Length != 3)
                throw new ArgumentException("invalid axisZ");

            var o = new Ext.Point3D(origin[0], origin[1], origin[2]);
            var a = new Ext.Vector3D(axis1[0], axis1[1], axis1[2]);
            var b = new Ext.Vector3D(axis2[0], axis2[1], axis2[2]);
            var c = new Ext.Vector3D(axis3[0], axis3[1], axis3[2]);
            return new FilterByBox(o, a, b, c);
        }
    }
}
