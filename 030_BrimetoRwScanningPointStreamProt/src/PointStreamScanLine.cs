/*
 * Wraps one complete scan line message held in a byte array. The layout is a header, then sections
 * that each start with a fixed-size section header, then a trailing note of NoteSize bytes. The
 * constructor parses and validates the header and walks the section chain once, so a malformed
 * section fails at construction. A default value has a null buffer and counts as empty. The span
 * and the checksum use FullMessageSize, because the buffer may be larger than the message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Brimeto.Rw.Scanning.PointStreamProtocol.Internal;
using Brimeto.Rw.Scanning.PointStreamProtocol.Decoder;

namespace Brimeto.Rw.Scanning.PointStreamProtocol
{
    public readonly struct PointStreamScanLine
    {
        public readonly byte[] Buffer;
        public readonly PointStreamScanLineHeader Header;

        public PointStreamScanLine(byte[] buffer)
        {
            Buffer = buffer ?? throw new ArgumentNullException(nameof(buffer));
            var header = new PointStreamScanLineHeader(buffer);
            Header = header;
            var nextSectionOffset = header.HeaderSize;
            // Enumerating every section here forces the zero-size check in EnumerateSections to
            // run, so a bad section throws InvalidDataException from the constructor.
            foreach (var sec in EnumerateSections(buffer, header))
                nextSectionOffset = sec.Offset +
                                    PointStreamScanLineSection.SizeInBytes +
                                    sec.BufferSize;
        }

        public bool IsEmpty => Buffer == null;
        public int FullMessageSize => Header.FullMessageSize;
        /// <summary>
        /// The note is the last NoteSize bytes of the message. For example, size 1000 with note 24
        /// spans bytes 976..999.
        /// </summary>
        internal ReadOnlyMemory<byte> Note => new ReadOnlyMemory<byte>(Buffer, Header.FullMessageSize - Header.NoteSize, Header.NoteSize);

        /// <summary>
        /// creates a decoder for this scan line (INITIALIZES the internal buffers) HAS TO BE DISPOSED AFTERWARDS!
        /// </summary>
        public IPointStreamDecoder CreateDecoder()
        {
            if (IsEmpty) throw new InvalidOperationException("empty scan line");
            return DecoderFactory.Create(this);
        }

        public ReadOnlySpan<byte> AsSpan() => new ReadOnlySpan<byte>(Buffer, 0, FullMessageSize);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void UpdateCheckSum(ref int checksum)
        {
            var buff = Buffer;

            // Adds each byte as an unsigned value 0..255 to the caller's running total, so several
            // lines can share one checksum. For example, bytes 0x01 and 0xFF add 256.
            for (var i = 0; i < FullMessageSize; i++) checksum += buff[i];
        }

        public override string ToString()
        {
            var sb = new StringBuilder(Header.ToString());

            // get sections and process the ones I want to put in the header
            var sections = EnumerateSections(Buffer, Header).ToArray();
            // Only distinct values are kept. One value prints bare, several print as a bracketed
            // list, and a line with no sections prints "[]".
            var compressions = new HashSet<PointStreamDataCompression>(sections.Select(s => s.Compression));
            if (compressions.Count == 1) sb.AppendFormat(" Compression={0}", compressions.First());
            else sb.AppendFormat(" Compression=[{0}]", string.Join(", ", compressions));

            var strategies = new HashSet<PointStreamDataStrategy>(sections.Select(s => s.Strategy));
            if (strategies.Count == 1) sb.AppendFormat(" Strategies={0}", strategies.First());
            else sb.AppendFormat(" Strategies=[{0}]", string.Join(", ", strategies));

            return sb.ToString();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static IEnumerable<PointStreamScanLineSection> EnumerateSections(byte[] buffer, PointStreamScanLineHeader header)
        {
            // Sections start right after the header, whose length comes from the header field
            // rather than the fixed 68.
            var offset = header.HeaderSize;

            var endOfLastSection = header.FullMessageSize - header.NoteSize;
            while (offset < endOfLastSection)
            {
                var section = new PointStreamScanLineSection(buffer, offset);
                yield return section;
                // The section is yielded before this check, so a caller sees it before the
                // exception.
                if (section.BufferSize == 0) throw new InvalidDataException(section.ToString());
                offset += PointStreamScanLineSection.SizeInBytes + section.BufferSize;
            }
        }
    }
}
