/*
 * Reads and writes one engine vector layer through its native handle. Attribute definitions belong
 * to the layer, are indexed from zero and each carries a type. Vectors are fetched by index and
 * wrapped in the point, line or polygon class that matches the layer type fixed at construction.
 * AddVector copies the outline and any holes into unmanaged buffers described by PointArray and
 * HoleArray structs, checks that one attribute value is supplied per definition, and calls the
 * engine. All buffers are freed in a finally block whether or not the call succeeds.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Brimeto.eCognition.Engine
{
    /// enum of eCog_vector_attributeType
    public enum AttributeType
    {
        /// <summary>
        /// Numbers are the codes eCog_vector_getAttributeType returns, since that import writes
        /// this enum directly.
        /// </summary>
        Double = 2,
        String = 3
    }

    public class VectorLayer : IVectorLayer
    {
        #region Native API calls
        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_vector_getVectorCount(IntPtr layerPtr, out int vectorCount);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_vector_getVector(IntPtr layerPtr, int vectorIdx, out IntPtr vectorPtr);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_vector_getAttributeCount(IntPtr layerPtr, out int attrCount);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_vector_getAttributeName(IntPtr layerPtr,
            int attrIdx, out IntPtr attrName);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_vector_getAttributeType(IntPtr layerPtr,
            int attrIdx, out AttributeType attrType);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_vector_addAttributeDef(IntPtr layerPtr,
            [MarshalAs(UnmanagedType.LPStr)] string attrName, AttributeType attrType);

        /// <summary>
        /// PointArray and HoleArray go by value as pointer-and-count structs, and attribute values
        /// go as a native array of DblOrStrAttrVal.
        /// </summary>
        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_vector_addVector(IntPtr layerPtr, PointArray points, HoleArray holes,
            [MarshalAs(UnmanagedType.LPArray)] DblOrStrAttrVal[] attrVal);
        #endregion

        private readonly string _name;
        private readonly IntPtr _layerPtr;
        /// <summary>
        /// Fixed at construction and used to pick the wrapper class in GetVector; it is never read
        /// back from the engine.
        /// </summary>
        private readonly VectorType _type;


        public VectorLayer(string name, IntPtr layerPtr, VectorType type)
        {
            _name = name;
            _layerPtr = layerPtr;
            _type = type;
        }

        public string LayerName { get => _name; }
        public VectorType LayerType { get => _type; }
        /// <summary>
        /// The 3D types are 5 to 7, which are the 2D values plus four.
        /// </summary>
        public bool Is3DType => _type == VectorType.Point3D || _type == VectorType.Line3D || _type == VectorType.Polygon3D;

        public int GetAttributeCount()
        {
            int result = eCog_vector_getAttributeCount(_layerPtr, out int attrCount);
            ErrorHandler.ValidateResult(result);
            return attrCount;
        }

        public string GetAttributeName(int idx)
        {
            int result = eCog_vector_getAttributeName(_layerPtr, idx, out IntPtr attrPtr);
            ErrorHandler.ValidateResult(result);

            return Marshal.PtrToStringAnsi(attrPtr);
        }

        public AttributeType GetAttributeType(int idx)
        {
            int result = eCog_vector_getAttributeType(_layerPtr, idx, out AttributeType attrType);
            ErrorHandler.ValidateResult(result);

            return attrType;
        }

        public int GetVectorCount()
        {
            int result = eCog_vector_getVectorCount(_layerPtr, out int vectorCount);
            ErrorHandler.ValidateResult(result);

            return vectorCount;
        }

        /// <summary>
        /// The wrapper class follows LayerType, not the vector itself. For example, a Polygon3D
        /// layer returns VectorPolygon, so a cast to IVectorPolygon reaches GetHoles.
        /// </summary>
        public IVectorBase GetVector(int idx)
        {
            int result = eCog_vector_getVector(_layerPtr, idx, out IntPtr vectorPtr);
            ErrorHandler.ValidateResult(result);

            switch (LayerType)
            {
                case VectorType.Point2D:
                case VectorType.Point3D:
                    return new VectorPoint(vectorPtr);
                case VectorType.Line2D:
                case VectorType.Line3D:
                    return new VectorLine(vectorPtr);
                case VectorType.Polygon2D:
                case VectorType.Polygon3D:
                    return new VectorPolygon(vectorPtr);
                // Reached only when the layer was constructed with a value outside the six defined
                // types.
                default:
                    throw new ECognitionException("Unknown vector type.");
            }
        }

        /// <summary>
        /// Each definition added here raises the count that AddVector checks, so every later vector
        /// needs one more attribute value.
        /// </summary>
        public void AddAttributeDefinition(string attrName, AttributeType attrType)
        {
            ErrorHandler.RunAndValidate(eCog_vector_addAttributeDef, _layerPtr, attrName, attrType);
        }

        /// <summary>
        /// holes may be null; otherwise each entry is a separate point array. For example, a square
        /// with one triangular hole allocates buffers for 4 and 3 ECogPoint structs plus one
        /// PointArray slot in the hole table.
        /// </summary>
        public void AddVector(ECogPoint[] points, List<ECogPoint[]> holes, DblOrStrAttrVal[] attributeValues)
        {
            int elementSize = Marshal.SizeOf(typeof(ECogPoint));
            int fixedPointSize = Marshal.SizeOf(typeof(PointArray));
            IntPtr pointsPtr = Marshal.AllocHGlobal(elementSize * points.Length);
            List<IntPtr> holeMemPtrList = new List<IntPtr>();
            // One PointArray slot per hole. When holes is null the pointer stays zero and the
            // engine receives a HoleArray with count 0.
            IntPtr holesMem = holes == null ? IntPtr.Zero : Marshal.AllocHGlobal(fixedPointSize * holes.Count);
            try
            {
                // testPointers is the PointArray describing the outer points, and it is what the
                // engine receives.
                var testPointers = CopyPointsToUnmanaged(points, pointsPtr);

                HoleArray holeArrayStruct = new HoleArray { holes = IntPtr.Zero, count = 0 };
                if (holes != null)
                {
                    IntPtr oneHolePtr = holesMem;

                    foreach (var hole in holes)
                    {
                        IntPtr holePtr = Marshal.AllocHGlobal(elementSize * hole.Length);
                        // Recorded before copying so the finally block frees it even if a later
                        // step throws.
                        holeMemPtrList.Add(holePtr);

                        PointArray pointArrayStruct = CopyPointsToUnmanaged(hole, holePtr);
                        // fDeleteOld is false because the slot is freshly allocated and holds no
                        // earlier structure.
                        Marshal.StructureToPtr<PointArray>(pointArrayStruct, oneHolePtr, false);

                        oneHolePtr = IntPtr.Add(oneHolePtr,
                            Marshal.SizeOf<PointArray>(pointArrayStruct));
                    }

                    holeArrayStruct.holes = holesMem;
                    holeArrayStruct.count = holes.Count;
                }

                var attrValueCount = attributeValues == null ? 0 : attributeValues.Length;
                // Checked after the buffers are built but before the native call, and the finally
                // block still frees them when this throws. For example, a layer with two
                // definitions and null attributeValues fails because 2 differs from 0.
                if (GetAttributeCount() != attrValueCount)
                {
                    throw new ECognitionException("Invalid count of attribute values. Must contain values for all attribute definitions.");
                }

                ErrorHandler.RunAndValidate(eCog_vector_addVector, _layerPtr, testPointers, holeArrayStruct, attributeValues);
            }
            finally
            {
                // FreeHGlobal accepts IntPtr.Zero, so a null holes list needs no special case.
                Marshal.FreeHGlobal(pointsPtr);
                Marshal.FreeHGlobal(holesMem);
                foreach (var memPtr in holeMemPtrList)
                {
                    Marshal.FreeHGlobal(memPtr);
                }
            }
        }

        /// <summary>
        /// Writes the points contiguously at pointsPtr, which must have room for points.Length
        /// ECogPoint structs. It returns a PointArray that points at that buffer, and the caller
        /// keeps ownership of it.
        /// </summary>
        private static PointArray CopyPointsToUnmanaged(ECogPoint[] points, IntPtr pointsPtr)
        {
            var arrayPtr = pointsPtr;
            foreach (var p in points)
            {
                Marshal.StructureToPtr<ECogPoint>(p, arrayPtr, false);
                arrayPtr = IntPtr.Add(arrayPtr, Marshal.SizeOf<ECogPoint>(p));
            }
            PointArray pointArrayStruct = new PointArray { points = pointsPtr, count = points.Length };

            return pointArrayStruct;
        }
    }
}
