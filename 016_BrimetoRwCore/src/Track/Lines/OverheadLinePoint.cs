/*
 * Describes a named point on a contact wire with a type and a 3D coordinate, and converts it to
 * and from bytes. The layout is a four-byte name length, the name's UTF-8 bytes, the coordinate
 * bytes, then the type as a four-byte integer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Track.Lines
{
    public struct OverheadLinePoint
    {
        public OverheadLinePoint(string pointNumber, OverheadLinePointType type, Point3D coordinate)
        {
            PointNumber = pointNumber;
            Type = type;
            Coordinate = coordinate;
        }

        public string PointNumber { get; set; }
        public OverheadLinePointType Type { get; }
        public Point3D Coordinate { get; }

        /// <summary>
        /// The name P12 gives 4 + 3 + coordinate bytes + 4. BitConverter uses the machine's byte
        /// order, so the writer and the reader must share it.
        /// </summary>
        public static byte[] ToBytes(OverheadLinePoint point)
        {
            List<byte> bytes = new List<byte>();
            byte[] strBytes = Encoding.UTF8.GetBytes(point.PointNumber);
            bytes.AddRange(BitConverter.GetBytes(strBytes.Length));
            bytes.AddRange(strBytes);
            bytes.AddRange(point.Coordinate.ToBytes());
            bytes.AddRange(BitConverter.GetBytes((int)point.Type));
            return bytes.ToArray();
        }

        /// <summary>
        /// Reads one point at offset and advances offset past it, so points can be read back to
        /// back. The coordinate is skipped as 24 bytes, so Point3D.ToBytes must write exactly 24
        /// bytes for the later reads to line up.
        /// </summary>
        public static OverheadLinePoint FromBytes(byte[] buffer, ref int offset)
        {
            var length = BitConverter.ToInt32(buffer, offset);
            offset += sizeof(int);
            var pointNumber = Encoding.UTF8.GetString(buffer, offset, length);
            offset += length;
            var coordinate = new Brimeto.Rw.Core.VectorMath.Point3D(buffer, offset);
            offset += 24;
            var type = (OverheadLinePointType)BitConverter.ToInt32(buffer, offset);
            offset += sizeof(int);
            return new OverheadLinePoint(pointNumber, type, coordinate);
        }
    }
}
