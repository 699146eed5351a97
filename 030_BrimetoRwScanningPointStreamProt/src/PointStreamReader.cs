/*
 * Reads scan line messages from a byte stream, either blocking or asynchronously. Each read first
 * hunts for a 68-byte header that starts with the magic begin bytes and ends with the magic end
 * bytes, sliding the shared header buffer past any unmatched bytes. It then takes the full message
 * size from the header, asks the caller's allocator for a buffer, copies the header in and reads
 * the rest. End of stream gives an empty scan line or null, and no header within the seek limit
 * throws. The header buffer is reused across calls, so calls must not overlap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Brimeto.Rw.Scanning.PointStreamProtocol
{
    /// <summary>
    /// simple blocking reader wrapper (not thread safe)
    /// </summary>
    /// <remarks>assumptions: header + sections in one buffer is below <see cref="Int32.MaxValue"/></remarks>
    public sealed class PointStreamReader : IDisposable
    {
        /// <summary>
        /// Upper bound on bytes read while hunting for one header: 512 × 1024 = 524288. Past it the
        /// seek throws InvalidDataException instead of scanning forever.
        /// </summary>
        private const int MaximumSeekLength = 512 * 1024;
        private readonly Stream _stream;
        /// <summary>
        /// Holds the candidate header while seeking. On success it contains the accepted header,
        /// which the read methods copy to the start of the message buffer.
        /// </summary>
        private readonly byte[] _headerSeekBuffer;

        public PointStreamReader(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException();
            _stream = stream;
            _headerSeekBuffer = new byte[PointStreamScanLineHeader.SizeInBytes];
        }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// blocking read of a scan line in a buffer with the passed <paramref name="allocatorFunc"/>
        /// </summary>
        public PointStreamScanLine ReadScanLine(Func<int, byte[]> allocatorFunc)
        {
            // False means the stream ended before a full header was found. The default struct has
            // a null buffer, so IsEmpty is true.
            if (!SeekHeader()) return default(PointStreamScanLine);

            var messageSize = PeekValidatedMessageSize(_headerSeekBuffer);
            // The allocator gets the full message size, header included, and must return at least
            // that many bytes. A larger buffer also works, since the scan line uses
            // FullMessageSize rather than the array length.
            var buffer = allocatorFunc(messageSize);
            Buffer.BlockCopy(_headerSeekBuffer, 0, buffer, 0, PointStreamScanLineHeader.SizeInBytes);

            var offset = PointStreamScanLineHeader.SizeInBytes;
            // Read may return fewer bytes than asked, so this loops until the message is complete.
            // For example, with size 1000 it needs 932 more bytes after the 68 header bytes,
            // possibly over several reads.
            while (offset < messageSize)
            {
                var size = messageSize - offset;
                var cnt = _stream.Read(buffer, offset, size);
                // Zero bytes means end of stream in mid-message, so the partial buffer is dropped.
                if (cnt <= 0) return default(PointStreamScanLine);
                offset += cnt;
            }
            return new PointStreamScanLine(buffer);
        }

        /// <summary>
        /// blocking read of the scan lines up to the end of the stream, each in a buffer with the passed <paramref name="allocatorFunc"/>
        /// </summary>
        public IEnumerable<PointStreamScanLine> EnumerateScanLines(Func<int, byte[]> allocatorFunc)
        {
            PointStreamScanLine line;
            // Stops at the first empty line, which means end of stream. An InvalidDataException
            // from seeking or parsing propagates out of the enumeration.
            while (!(line = ReadScanLine(allocatorFunc)).IsEmpty)
                yield return line;
        }

        /// <summary>
        /// async read of a scan line in a buffer with the passed <paramref name="allocatorFunc"/>
        /// </summary>
        public async Task<PointStreamScanLine> ReadScanLineAsync(Func<int, byte[]> allocatorFunc, CancellationToken ct)
        {
            var buffer = await ReadScanLineBufferAsync(allocatorFunc, ct).ConfigureAwait(false);
            // A null buffer, from end of stream or cancellation, maps to an empty scan line.
            return buffer == null ? default(PointStreamScanLine) : new PointStreamScanLine(buffer);
        }

        public async Task<byte[]> ReadScanLineBufferAsync(Func<int, byte[]> allocateFunc, CancellationToken ct)
        {
            // A set token is reported as null rather than as an exception.
            if (!await SeekHeaderAsync(ct).ConfigureAwait(false) || ct.IsCancellationRequested) return null;

            var messageSize = PeekValidatedMessageSize(_headerSeekBuffer);
            var buffer = allocateFunc(messageSize);
            Buffer.BlockCopy(_headerSeekBuffer, 0, buffer, 0, PointStreamScanLineHeader.SizeInBytes);

            var offset = PointStreamScanLineHeader.SizeInBytes;
            while (offset < messageSize)
            {
                var size = messageSize - offset;
                var cnt = await _stream.ReadAsync(buffer, offset, size, ct).ConfigureAwait(false);
                if (cnt <= 0 || ct.IsCancellationRequested) return null;
                offset += cnt;
            }
            return buffer;
        }

        public void Dispose()
        {
            _stream.Dispose();
            IsDisposed = true;
        }
        
        /// <summary>
        /// Async twin of SeekHeader with the same sliding logic. It also returns false when the
        /// token is set after a read.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private async Task<bool> SeekHeaderAsync(CancellationToken ct)
        {
            var buffer = _headerSeekBuffer;

            var totalSize = 0;
            var offset = 0;
            do
            {
                // totalSize counts the bytes requested from the stream: 68 on the first pass, then
                // only the bytes needed to refill after a shift.
                totalSize += PointStreamScanLineHeader.SizeInBytes - offset;
                while (offset < PointStreamScanLineHeader.SizeInBytes)
                {
                    var size = PointStreamScanLineHeader.SizeInBytes - offset;
                    var cnt = await _stream.ReadAsync(buffer, offset, size, ct).ConfigureAwait(false);
                    if (cnt <= 0 || ct.IsCancellationRequested)
                        return false;

                    offset += cnt;
                }

                var magicBeginIndex = PointStreamScanLineHeader.IndexOfMagicBeginBytes(buffer);
                if (magicBeginIndex == 0)
                {
                    if (PointStreamScanLineHeader.BufferHasMagicEnd(buffer)) return true;
                    magicBeginIndex = PointStreamScanLineHeader.IndexOfMagicBeginBytes(buffer, offset: 1);
                }
                offset = AdvanceBufferAndOffset(magicBeginIndex, buffer, offset);
            } while (totalSize < MaximumSeekLength);

            throw new InvalidDataException("Failed to find magic header begin bytes 0x0D15EA5E");
        }

        /// <summary>
        /// Fills the 68-byte buffer, then looks for the magic begin. A match at index 0 with the
        /// magic end at bytes 64..67 is accepted. Otherwise the buffer is shifted so the next
        /// candidate starts at 0, or it is discarded when there is none.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool SeekHeader()
        {
            var buffer = _headerSeekBuffer;
            var offset = 0;
            var totalSize = 0;
            do
            {
                totalSize += PointStreamScanLineHeader.SizeInBytes - offset;
                while (offset < PointStreamScanLineHeader.SizeInBytes)
                {
                    var size = PointStreamScanLineHeader.SizeInBytes - offset;
                    var cnt = _stream.Read(buffer, offset, size);
                    if (cnt <= 0) return false;

                    offset += cnt;
                }

                var magicBeginIndex = PointStreamScanLineHeader.IndexOfMagicBeginBytes(buffer);
                // A begin marker at 0 without an end marker is a false hit, so the search resumes
                // at index 1.
                if (magicBeginIndex == 0)
                {
                    if (PointStreamScanLineHeader.BufferHasMagicEnd(buffer)) return true;
                    magicBeginIndex = PointStreamScanLineHeader.IndexOfMagicBeginBytes(buffer, offset: 1);
                }

                // Example: a match at index 10 moves bytes 10..67 to 0..57 and sets offset to 58,
                // so the next pass reads only 10 new bytes.
                offset = AdvanceBufferAndOffset(magicBeginIndex, buffer, offset);
            } while (totalSize < MaximumSeekLength);

            throw new InvalidDataException("Failed to find magic header begin bytes 0x0D15EA5E");
        }

        /// <summary>
        /// Reads the size from bytes 8..11 as a uint cast to int. Anything below the header size,
        /// including a value that turns negative in the cast, is rejected before the allocator sees
        /// it.
        /// </summary>
        private static int PeekValidatedMessageSize(byte[] headerBuffer)
        {
            var messageSize = PointStreamScanLineHeader.PeekFullMessageSize(headerBuffer);
            if (messageSize < PointStreamScanLineHeader.SizeInBytes)
                throw new InvalidDataException($"invalid message size={messageSize}, min. size={PointStreamScanLineHeader.SizeInBytes}");
            return messageSize;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int AdvanceBufferAndOffset(int magicBeginIndex, byte[] buffer, int offset)
        {
            // -1 (nothing found) returns offset 0, so the next pass reads a whole new header.
            if (magicBeginIndex <= 0) return 0;
            for (var j = magicBeginIndex; j < PointStreamScanLineHeader.SizeInBytes; j++)
                buffer[j - magicBeginIndex] = buffer[j];
            // The caller passes 68 here, so the result is the number of kept bytes, 68 minus the
            // index.
            offset -= magicBeginIndex;
            return offset;
        }
    }
}
