/*
 * Writes overhead lines in the format that OverheadLineFileReader reads. Each call builds a whole
 * record in memory and then writes it in one go. The record holds the spline bytes, "Points" with
 * a count and the points, and then "Track" with a length and a UTF-8 name. An Int32 byte count is
 * placed in front of the record. Disposing closes the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Brimeto.Rw.Core.Interpolation.Parametric;
using Brimeto.Rw.Core.Track.Lines;

namespace Brimeto.Rw.IO.Track.Lines
{
    public class OverheadLineFileWriter : IDisposable
    {
        private readonly Stream _stream;

        public OverheadLineFileWriter(string filename)
            : this(File.Create(filename))
        { }

        internal OverheadLineFileWriter(Stream stream)
        {
            _stream = stream;
        }

        /// <summary>
        /// Writes an overhead line into a file with the following structure:
        /// Int32:	Number of bytes containing all data from the overhead line
        /// Byte[]: remainging data as one byte array
        /// </summary>
        /// <param name="line">The overhead line</param>
        public void WriteOverheadLine(OverheadLine line)
        {
            // The payload is built first so that its size is known before the prefix is inserted.
            // The prefix counts only the payload: a 120-byte payload is written as 124 bytes with
            // the value 120.
            var data = new List<byte>();
            // write axis
            var axis = BSpline.ToBytes(line.Line);
            data.AddRange(axis);
            // write points
            var signature = Encoding.ASCII.GetBytes("Points");
            data.AddRange(signature);
            data.AddRange(BitConverter.GetBytes(line.Points.Count));
            foreach (var point in line.Points)
            {
                data.AddRange(OverheadLinePoint.ToBytes(point));
            }

            // write track name
            var tracksignature = Encoding.ASCII.GetBytes("Track");
            data.AddRange(tracksignature);
            // A null ReferenceTrackName makes Encoding.GetBytes throw ArgumentNullException, so a
            // line needs at least an empty name.
            var name = Encoding.UTF8.GetBytes(line.ReferenceTrackName);
            data.AddRange(BitConverter.GetBytes(name.Length));
            data.AddRange(name);
            // write length of stream
            data.InsertRange(0, BitConverter.GetBytes(data.Count));
            _stream.Write(data.ToArray(), 0, data.Count);
        }

        public void Dispose()
        {
            _stream.Close();
        }
    }
}
