/*
 * Line-shaped vector; all behavior, including reading points, comes from VectorBase.
 */
using System;

namespace Brimeto.eCognition.Engine
{
    public class VectorLine : VectorBase, IVectorLine
    {
        public VectorLine(IntPtr vectorPtr) : base(vectorPtr) { }
    }
}
