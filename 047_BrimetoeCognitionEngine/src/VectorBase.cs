/*
 * Base for the point, line and polygon wrappers around a native vector handle supplied by
 * VectorLayer.GetVector. It reads a vector's attribute values by index, as text or as double.
 * Coordinates are built by asking the engine for the point count and then for each point in turn.
 * Every native call is status-checked, so any nonzero code from the engine surfaces as an
 * exception.
 */
using System;
using System.Runtime.InteropServices;

namespace Brimeto.eCognition.Engine
{
    public abstract class VectorBase : IVectorBase
    {
        /// <summary>
        /// This class never releases the handle.
        /// </summary>
        protected readonly IntPtr _vectorPtr;

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_vector_getAttributeValStr(IntPtr vectorPtr,
            int attrIdx, out IntPtr attrVal);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_vector_getAttributeValDbl(IntPtr vectorPtr,
            int attrIdx, out double attrVal);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_vector_getPointCount(IntPtr vectorPtr,
            out int pointCount);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_vector_getPoint(IntPtr vectorPtr,
            int pointIdx, out ECogPoint point);

        protected VectorBase(IntPtr vectorPtr)
        {
            _vectorPtr = vectorPtr;
        }

        /// <summary>
        /// The index is the same one used by VectorLayer.GetAttributeName, and
        /// VectorLayer.GetAttributeType tells which getter applies. The text is copied as ANSI, and
        /// the native pointer is not freed here.
        /// </summary>
        public string GetAttributeText(int idx)
        {
            int result = eCog_vector_getAttributeValStr(_vectorPtr, idx, out IntPtr attrPtr);
            ErrorHandler.ValidateResult(result);
            return Marshal.PtrToStringAnsi(attrPtr);
        }

        public double GetAttributeDouble(int idx)
        {
            // no need to free pointer since the value is returned directly
            int result = eCog_vector_getAttributeValDbl(_vectorPtr, idx, out double attrVal);
            ErrorHandler.ValidateResult(result);
            return attrVal;
        }

        /// <summary>
        /// For example, a line with 3 points costs one count call plus 3 point calls, each
        /// validated. Any failure aborts the read and no partial array is returned.
        /// </summary>
        public ECogPoint[] GetPoints()
        {
            int result = eCog_vector_getPointCount(_vectorPtr, out int pointCount);
            ErrorHandler.ValidateResult(result);

            ECogPoint[] points = new ECogPoint[pointCount];
            for (int pointIdx = 0; pointIdx < pointCount; ++pointIdx)
            {
                result = eCog_vector_getPoint(_vectorPtr, pointIdx, out ECogPoint p);
                ErrorHandler.ValidateResult(result);
                points[pointIdx] = p;
            }

            return points;
        }
    }
}
