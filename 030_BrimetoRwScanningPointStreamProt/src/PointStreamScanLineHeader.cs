/*
 * Gives typed read access to the header at the start of a message buffer without copying it. Each
 * property reads its field from the shared array on every access with BitConverter, in machine
 * byte order. The static helpers work on a raw buffer before any header is built, which the reader
 * uses for seeking and for the size check. The constructor requires at least 68 bytes and version
 * 2 or later, and it caches the message size, profile index and point count.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Brimeto.Rw.Scanning.PointStreamProtocol
{
    public readonly struct PointStreamScanLineHeader
    {
        /// <summary>
        /// Layout: magic begin at 0, version 4, message size 8, profile index 12, point count 16,
        /// device id 20, zenith 24, falling horizon 28, timestamps at 32 and 40, time between
        /// points 48, header size 56, note size 60, magic end 64..67.
        /// </summary>
        public const int SizeInBytes = 68;
        public const uint MinVersion = 2u;
        public const double SubSecondResolution = 1e-06;

        private const int IndexOfDeviceId = 20;
        /// <summary>
        /// Each magic value is stored least significant byte first, so B0 and E0 are the first
        /// bytes in the buffer.
        /// </summary>
        private const byte MagicB3 = 0x0D;
        private const byte MagicB2 = 0x15;
        private const byte MagicB1 = 0xEA;
        private const byte MagicB0 = 0x5E;
        private const byte MagicE3 = 0xDE;
        private const byte MagicE2 = 0xAD;
        private const byte MagicE1 = 0xBE;
        private const byte MagicE0 = 0xEF;
        private readonly byte[] _buffer;
        public readonly int FullMessageSize;
        public readonly uint ProfileIndex;
        public readonly int NbPoints;

        #region beginning of frame only fields

        /// <summary>
        /// returns the index of the first occurrence of 0d15ea5e, else the index of a first byte of it within the last 3 bytes, or -1 if not found
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int IndexOfMagicBeginBytes(byte[] buffer, int offset = 0)
        {
            // The bound of 65 keeps i + 3 inside the 68 bytes, so full matches are only found at
            // indices 0..64.
            for (var i = offset; i < SizeInBytes - 3; i++)
            {
                if (buffer[i] != MagicB0) continue;
                if (buffer[i + 1] != MagicB1) continue;
                if (buffer[i + 2] != MagicB2) continue;
                if (buffer[i + 3] != MagicB3) continue;
                return i;
            }

            // find first occurrence of magicB0
            for (var i = Math.Max(offset, 65); i < SizeInBytes; i++)
                if (buffer[i] == MagicB0)
                    return i;

            return -1;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool BufferHasMagicEnd(byte[] buffer)
        {
            return buffer[64] == MagicE0
                && buffer[65] == MagicE1
                && buffer[66] == MagicE2
                && buffer[67] == MagicE3;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int PeekFullMessageSize(byte[] buffer)
        {
            // Gives the same value the constructor reads, but is available before the full message
            // is in memory.
            return (int)BitConverter.ToUInt32(buffer, 8);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetDeviceId(Span<byte> buffer, byte deviceId)
        {
            var offset = IndexOfDeviceId;
            // The id field is four bytes wide: only the low byte holds the id, and the other three
            // are zeroed.
            buffer[offset++] = deviceId;
            buffer[offset++] = 0;
            buffer[offset++] = 0;
            buffer[offset] = 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double PeekLastSeenTrigger(Span<byte> buffer)
        {
            var msecs = System.Runtime.InteropServices.MemoryMarshal.Read<uint>(buffer.Slice(40, 4));
            var usecs = System.Runtime.InteropServices.MemoryMarshal.Read<uint>(buffer.Slice(44, 4));
            // Whole part from the first uint plus 1e-6 times the second. For example, 12 and
            // 500000 give 12.5, the same formula as LastSeenTriggerTimestamp.
            return msecs + SubSecondResolution * usecs;
        }
        #endregion

        public PointStreamScanLineHeader(byte[] buffer)
        {
            _buffer = buffer ?? throw new ArgumentNullException(nameof(buffer));

            // Checks only that the header fits, not that the whole message does.
            if (buffer.Length < SizeInBytes)
                throw new InvalidDataException($"invalid header size={buffer.Length} != {SizeInBytes}");

            FullMessageSize = (int)BitConverter.ToUInt32(_buffer, 8);
            ProfileIndex = BitConverter.ToUInt32(_buffer, 12);
            NbPoints = (int)BitConverter.ToUInt32(_buffer, 16);

            // Rejects versions 0 and 1.
            if (Version < MinVersion) throw new InvalidDataException($"deprecated format v{Version}, min. supported version={MinVersion}");
        }

        #region beginning of frame only fields (exposed)

        internal uint MagicBegin => BitConverter.ToUInt32(_buffer, 0);
        public uint Version => BitConverter.ToUInt32(_buffer, 4);
        public byte TornadoId
        {
            get => _buffer[IndexOfDeviceId];
            // Writes into the shared message buffer, so the change shows through every copy of
            // this struct and the owning scan line.
            set => SetDeviceId(_buffer, value);
        }

        public int ZenithIndex => (int)BitConverter.ToUInt32(_buffer, 24);
        public int FallingHorizonIndex => (int)BitConverter.ToUInt32(_buffer, 28);
        #endregion

        public double FirstPointTimestamp => BitConverter.ToUInt32(_buffer, 32) + SubSecondResolution * BitConverter.ToUInt32(_buffer, 36);
        public double TimeBetweenPoints => BitConverter.ToDouble(_buffer, 48);

        /// <summary>
        /// current size of the scan line v2 header
        /// </summary>
        public int HeaderSize => (int)BitConverter.ToUInt32(_buffer, 56);

        /// <summary>
        /// current size of the last (note) section at the end of the message
        /// </summary>
        public int NoteSize => (int)BitConverter.ToUInt32(_buffer, 60);

        internal uint MagicEnd => BitConverter.ToUInt32(_buffer, 64);

        #region trigger / tracking left/right / time
        public double LastSeenTriggerTimestamp => BitConverter.ToUInt32(_buffer, 40) + SubSecondResolution * BitConverter.ToUInt32(_buffer, 44);
        #endregion

        public void Write(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            // Writes HeaderSize bytes as read from the buffer, which need not equal the fixed 68.
            stream.Write(_buffer, 0, HeaderSize);
        }

        internal int Write(byte[] buffer, int offset)
        {
            var headerSize = HeaderSize;
            System.Array.Copy(_buffer, 0, buffer, offset, headerSize);
            // Returns the offset just past the copied header, so writes can be chained.
            return offset + headerSize;
        }

        public override string ToString()
        {
            return $"Profile[{ProfileIndex}] with {NbPoints} points";
        }
    }
}
