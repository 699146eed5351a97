/*
 * Serializes a shape tracing line to and from one length-prefixed binary record. Write assembles
 * the payload: "Points", an Int32 count, 24 bytes per point, and then "Track" and "Feature"
 * sections, each with a length and UTF-8 text. It then inserts the payload size in front. Read
 * takes the prefix and loads exactly that many bytes. It then walks the payload with a shared
 * offset through ReadString, in the same order as Write. Any mismatch in a signature, count or
 * length throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track.Lines;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.IO.Track.Lines
{
    public static class ShapeTracingLineIo
    {
        // data structure:
        // * uint32 or int32: byte count of all aggregated data
        // ** ascii string "Points"
        // ** uint32: point count
        // *** point[] (compound data type Point3D)
        // ** ascii string "Track"
        // ** uint32: track name length (in bytes)
        // ** utf8: track name (unicode encoded string)
        // ** ascii string "Feature"
        // ** uint32: feature code length (in bytes)
        // ** utf8: feature code (unicode encoded string)

        public static void Write(Stream stream, ShapeTracingLine line)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }
            if (line == null)
            {
                throw new ArgumentNullException(nameof(line));
            }

            // aggregate the content of our struct into a List<byte>
            var byteInsertlist = new List<byte>();

            // add the signature "Points"
            var signature = Encoding.ASCII.GetBytes("Points");
            byteInsertlist.AddRange(signature);

            // add the point count (4 bytes)
            byteInsertlist.AddRange(BitConverter.GetBytes(line.Coordinates.Length));

            // add each point
            foreach (var point in line.Coordinates)
            {
                // 3 doubles with 8 bytes each
                byteInsertlist.AddRange(point.ToBytes());
            }

            // add track name and feature
            WriteString(byteInsertlist, "Track", line.ReferenceTrackName);
            WriteString(byteInsertlist, "Feature", line.FreatureCode);

            // at the beginning, add the byte count of all previous bytes
            byteInsertlist.InsertRange(0, BitConverter.GetBytes(byteInsertlist.Count));

            // output all data
            stream.Write(byteInsertlist.ToArray(), 0, byteInsertlist.Count);
        }

        /// <summary>
        /// The length written is the UTF-8 byte count, not the character count; for example, "ä" is
        /// written with length 2.
        /// </summary>
        private static void WriteString(List<byte> data, string identifier, string input)
        {
            var signature = Encoding.ASCII.GetBytes(identifier);
            data.AddRange(signature);
            var name = Encoding.UTF8.GetBytes(input);
            // NOTE: first write data length in bytes, then write data itself
            data.AddRange(BitConverter.GetBytes(name.Length));
            data.AddRange(name);
        }

        /// <summary>
        /// Reads exactly one record and leaves the stream after it. Bytes left in the payload after
        /// the feature code are ignored.
        /// </summary>
        public static ShapeTracingLine Read(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // read the byte count of all aggregated data
            var buffer = new byte[sizeof(int)];
            try
            {
                stream.ReadFully(buffer, 0, sizeof(int));
            }
            catch (EndOfStreamException)
            {
                throw new InvalidDataException("The file format seems to be corrupted");
            }

            var completeSize = BitConverter.ToInt32(buffer, 0);
            // Checked against the remaining length only when the stream can seek; otherwise only a
            // short read is detected.
            if (completeSize < 0 || (stream.CanSeek && completeSize > stream.Length - stream.Position))
            {
                throw new InvalidDataException("The file format seems to be corrupted");
            }
            var buffer2 = new byte[completeSize];
            try
            {
                stream.ReadFully(buffer2, 0, completeSize);
            }
            catch (EndOfStreamException)
            {
                throw new InvalidDataException("The file format seems to be corrupted");
            }

            var offset = 0;
            // read points of shape tracing line
            var pointSignature = new byte[Encoding.ASCII.GetBytes("Points").Length];
            Array.Copy(buffer2, offset, pointSignature, 0, pointSignature.Length);

            if (Encoding.ASCII.GetString(pointSignature) != "Points")
            {
                throw new SerializationException("Shape tracing line data seems to be corrupt");
            }
            offset += pointSignature.Length;

            var pointCount = new byte[4];
            Array.Copy(buffer2, offset, pointCount, 0, 4);
            offset += 4;

            var numPoints = BitConverter.ToInt32(pointCount, 0);
            // Each point takes 3 × 8 = 24 bytes. With 100 bytes left, at most 4 points are
            // accepted, so a corrupt count cannot force a huge allocation.
            if (numPoints < 0 || numPoints > (buffer2.Length - offset) / (3 * sizeof(double)))
            {
                throw new SerializationException("Shape tracing line data seems to be corrupt");
            }
            var points = new Point3D[numPoints];
            for (var i = 0; i < numPoints; i++)
            {
                var pointBytes = new byte[3 * sizeof(double)];
                Array.Copy(buffer2, offset, pointBytes, 0, 3 * sizeof(double));
                offset += 3 * sizeof(double);
                points[i] = new Point3D(pointBytes, 0);
            }

            // Must follow the write order, "Track" before "Feature"; swapping them fails the
            // signature check.
            var trackName = ReadString(buffer2, "Track", ref offset);
            var featureCode = ReadString(buffer2, "Feature", ref offset);

            // The constructor takes the feature code before the track name, the reverse of the
            // read order.
            return new ShapeTracingLine(points, featureCode, trackName);
        }

        /// <summary>
        /// Advances the shared offset past the signature, the length and the text. The length must
        /// fit into the rest of the buffer.
        /// </summary>
        private static string ReadString(byte[] buffer, string identifier, ref int offset)
        {
            var signature = new byte[Encoding.ASCII.GetBytes(identifier).Length];
            Array.Copy(buffer, offset, signature, 0, signature.Length);
            offset += signature.Length;
            if (Encoding.ASCII.GetString(signature) != identifier)
            {
                throw new SerializationException("Shape tracing line data seems to be corrupt");
            }

            var incomingByteCount = new byte[sizeof(int)];
            Array.Copy(buffer, offset, incomingByteCount, 0, incomingByteCount.Length);
            offset += incomingByteCount.Length;
            var numBytes = BitConverter.ToInt32(incomingByteCount, 0);
            if (numBytes < 0 || numBytes > buffer.Length - offset)
            {
                throw new SerializationException("Shape tracing line data seems to be corrupt");
            }
            var stringBytes = new byte[numBytes];
            Array.Copy(buffer, offset, stringBytes, 0, numBytes);
            offset += numBytes;
            return Encoding.UTF8.GetString(stringBytes);
        }
    }
}
