/*
 * Point vector whose GetPoint returns the first coordinate from VectorBase.GetPoints; if there are
 * no points, indexing throws.
 */
using System;

namespace Brimeto.eCognition.Engine
{
    public class VectorPoint : VectorBase, IVectorPoint
    {
        public VectorPoint(IntPtr vectorPtr) : base(vectorPtr) { }

        public ECogPoint GetPoint()
        {
            return GetPoints()[0];
        }
    }
}
