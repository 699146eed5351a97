/*
 * Adds hole reading to the polygon vector wrapper. GetHoles asks the engine for the hole count and
 * then, for each hole, a native hole handle, its point count and each point. It builds one
 * coordinate array per hole in engine order. The outer ring still comes from VectorBase.GetPoints.
 * Every call is status-checked, so a failure aborts the whole read and no partial list is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Brimeto.eCognition.Engine
{
    public class VectorPolygon : VectorBase, IVectorPolygon
    {
        #region Native API calls
        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_vector_getHoleCount(IntPtr vectorPtr, out int holeCount);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_vector_getHole(IntPtr vectorPtr,
            int holeIdx, out IntPtr holePtr);

        /// <summary>
        /// These two take the hole handle from eCog_vector_getHole, not the vector handle.
        /// </summary>
        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_vector_getHolePointCount(IntPtr holePtr,
            out int pointCount);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_vector_getHolePoint(IntPtr holePtr,
            int pointIdx, out ECogPoint point);
        #endregion

        public VectorPolygon(IntPtr vectorPtr) : base(vectorPtr) { }

        public List<ECogPoint[]> GetHoles()
        {
            int result = eCog_vector_getHoleCount(_vectorPtr, out int holeCount);
            ErrorHandler.ValidateResult(result);

            // Capacity is preset to the hole count, and a polygon without holes returns an empty
            // list rather than null.
            List<ECogPoint[]> holes = new List<ECogPoint[]>(holeCount);
            for (int holeIdx = 0; holeIdx < holeCount; ++holeIdx)
            {
                result = eCog_vector_getHole(_vectorPtr, holeIdx, out IntPtr holePtr);
                ErrorHandler.ValidateResult(result);

                result = eCog_vector_getHolePointCount(holePtr, out int pointCount);
                ErrorHandler.ValidateResult(result);

                ECogPoint[] points = new ECogPoint[pointCount];
                for (int pointIdx = 0; pointIdx < pointCount; ++pointIdx)
                {
                    result = eCog_vector_getHolePoint(holePtr, pointIdx, out ECogPoint p);
                    ErrorHandler.ValidateResult(result);
                    points[pointIdx] = p;
                }

                holes.Add(points);
            }

            return holes;
        }
    }
}
