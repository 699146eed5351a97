/*
 * Reads overhead lines from a binary stream, one record per ReadOverheadLine call. Each record is
 * an Int32 byte count followed by a payload. The payload holds a BSpline axis, "Points" with an
 * Int32 count and the points, and then an optional "Track" section with a UTF-8 reference track
 * name. When the source is a file, its name becomes the line number and its folder name becomes
 * the track name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Interpolation.Parametric;
using Brimeto.Rw.Core.Track.Lines;

namespace Brimeto.Rw.IO.Track.Lines
{
    public class OverheadLineFileReader : IDisposable
    {
        private readonly Stream _stream;
        /// <summary>
        /// Set only when the stream is a FileStream; otherwise it stays null and the matching
        /// property throws.
        /// </summary>
        private readonly string _lineNumber;
        private readonly string _trackName;

        /// <summary>
        /// The chained constructor runs first and already sets both fields from the FileStream
        /// name. The body then sets them again from the given filename.
        /// </summary>
        public OverheadLineFileReader(string filename)
            : this(File.OpenRead(filename))
        {
            var fileinfo = new FileInfo(filename);
            _lineNumber = Path.GetFileNameWithoutExtension(fileinfo.Name);
            _trackName = fileinfo.Directory?.Name;
        }

        public OverheadLineFileReader(Stream stream)
        {
            _stream = stream;
            if (!(stream is FileStream fs))
            {
                return;
            }
            var fileinfo = new FileInfo(fs.Name);
            _lineNumber = Path.GetFileNameWithoutExtension(fileinfo.Name);
            _trackName = fileinfo.Directory?.Name;
        }

        public string LineNumber => _lineNumber ?? throw new InvalidOperationException("reader was not created from a file");
        public string TrackName => _trackName ?? throw new InvalidOperationException("reader was not created from a file");

        public OverheadLine ReadOverheadLine()
        {
            // read bytes for the axis
            var buffer = new byte[sizeof(int)];
            try
            {
                _stream.ReadFully(buffer, 0, sizeof(int));
            }
            catch (EndOfStreamException)
            {
                throw new InvalidDataException("The file format seems to be corrupted");
            }

            // Rejects a negative size, and a size larger than the remaining bytes when the stream
            // can seek; on other streams only the read count is checked.
            var sizeaxis = BitConverter.ToInt32(buffer, 0);
            if (sizeaxis < 0 || (_stream.CanSeek && sizeaxis > _stream.Length - _stream.Position))
            {
                throw new InvalidDataException("The file format seems to be corrupted");
            }
            var buffer2 = new byte[sizeaxis];
            try
            {
                _stream.ReadFully(buffer2, 0, sizeaxis);
            }
            catch (EndOfStreamException)
            {
                throw new InvalidDataException("The file format seems to be corrupted");
            }

            // FromBytes reports the offset just after the serialized spline, where the "Points"
            // signature must begin.
            var offset = BSpline.FromBytes(buffer2, 0, out BSpline axis);
            // read points of overhead line
            var pointsignature = new byte[Encoding.ASCII.GetBytes("Points").Length];
            Array.Copy(buffer2, offset, pointsignature, 0, pointsignature.Length);

            if (Encoding.ASCII.GetString(pointsignature) != "Points")
            {
                throw new SerializationException("Overheadline data seems to be currupt");
            }
            offset += pointsignature.Length;
            var pointcount = new byte[4];
            Array.Copy(buffer2, offset, pointcount, 0, 4);
            offset += 4;
            var points = new List<OverheadLinePoint>();
            // The count is converted again on each pass, and FromBytes moves the offset forward
            // through the ref parameter.
            for (var i = 0; i < BitConverter.ToInt32(pointcount, 0); i++)
            {
                points.Add(OverheadLinePoint.FromBytes(buffer2, ref offset));
            }
            // The reference track name starts empty, and LineNumber is null when the reader did
            // not come from a file.
            var line = new OverheadLine(axis, points, "") { LineNumber = _lineNumber };
            // Treats one or no remaining byte as the end of the record. For example, with a
            // 100-byte payload and offset 99, the line is returned without a track name.
            if (buffer2.Length <= offset + 1)
            {
                return line;
            }
            var sig = new byte[Encoding.ASCII.GetBytes("Track").Length];
            Array.Copy(buffer2, offset, sig, 0, sig.Length);
            offset += sig.Length;
            // A payload with some other signature here is accepted, and the line keeps its empty
            // reference track name.
            if (Encoding.ASCII.GetString(sig) == "Track")
            {
                var namebuffer = new byte[4];
                Array.Copy(buffer2, offset, namebuffer, 0, 4);
                offset += 4;
                var nameLength = BitConverter.ToInt32(namebuffer, 0);
                if (nameLength < 0 || nameLength > buffer2.Length - offset)
                {
                    throw new SerializationException("Overheadline data seems to be currupt");
                }
                var name = new byte[nameLength];
                Array.Copy(buffer2, offset, name, 0, nameLength);
                line.ReferenceTrackName = Encoding.UTF8.GetString(name);
            }
            return line;
        }

        public void Dispose()
        {
            // Closes the stream even when it was passed in by the caller.
            _stream.Close();
        }
    }
}
