/*
 * Plain data structs and enums exchanged between callers and the native engine. MemoryImage
 * carries raw pixels with their dimensions and sample type. The camera structs pair an image with
 * its pose. ECogPoint, PointArray, HoleArray and DblOrStrAttrVal describe vector geometry and
 * attribute values for VectorLayer.
 */
using System;
using System.Runtime.InteropServices;

namespace Brimeto.eCognition.Engine
{
    /// <summary>
    /// Values are powers of two from 1 to 128, skipping 64.
    /// </summary>
    public enum ImageDataType
    {
        Byte = 1,
        UInt16 = 2,
        Int16 = 4,
        UInt32 = 8,
        Int32 = 16,
        Float32 = 32,
        Float64 = 128
    }

    public struct MemoryCameraImage
    {
        /// <summary>
        /// Container for the memory image data
        /// </summary>
        public MemoryImage image;
        /// <summary>
        /// The world frame location of the image
        /// </summary>
        public CameraFrameInformation info;
    }

    /// <summary>
    /// The path is marshaled as UTF-8 through Utf8StringMarshaler whenever this struct goes to
    /// native code.
    /// </summary>
    public struct CameraImage
    {
        /// <summary>
        /// Path of the image file
        /// </summary>
        [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8StringMarshaler))]
        public string imagePath;
        /// <summary>
        /// The world frame location of the image
        /// </summary>
        public CameraFrameInformation info;
    }

    public struct MemoryImage
    {
        /// <summary>
        /// The data array is not allowed be reordered or changed while an analysis execution is ongoing
        /// </summary>
        public byte[] imgData;
        public Int32 width;
        public Int32 height;
        public Int32 channels;
        public ImageDataType type;
    }

    public struct ECogPoint
    {
        public Double X;
        public Double Y;
        public Double Z;
    }

    /// <summary>
    /// Only one value field matters, chosen by type: dblVal for Double and strVal for String.
    /// AddVector requires exactly one entry per attribute definition of the layer.
    /// </summary>
    public struct DblOrStrAttrVal
    {
        public Double dblVal;
        public string strVal;
        public AttributeType type;
    }

    /// <summary>
    /// Points to count contiguous ECogPoint structs. VectorLayer allocates this memory and frees it
    /// after the native call.
    /// </summary>
    public struct PointArray
    {
        public IntPtr points;
        public Int32 count;
    }
    /// <summary>
    /// holes points to count contiguous PointArray structs, one per hole.
    /// </summary>
    public struct HoleArray
    {
        public IntPtr holes;
        public Int32 count;
    }
}
