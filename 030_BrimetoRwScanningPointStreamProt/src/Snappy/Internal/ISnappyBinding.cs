/*
 * Pointer-based Snappy operations over raw byte buffers, each reporting a SnappyStatus. Compress
 * and Uncompress take the output length by ref, so the callee can read the capacity and write back
 * a length.
 */
namespace Brimeto.Rw.Scanning.PointStreamProtocol.Snappy.Internal
{
	internal interface ISnappyBinding
	{
		unsafe SnappyStatus Compress(byte* input, int inLength, byte* output, ref int outLength);
		unsafe SnappyStatus Uncompress(byte* input, int inLength, byte* output, ref int outLength);

		int GetMaxCompressedLength(int inLength);
		unsafe SnappyStatus GetUncompressedLength(byte* input, int inLength, out int outLength);
		unsafe SnappyStatus ValidateCompressedBuffer(byte* input, int inLength);
	}

	internal enum SnappyStatus
	{
		Ok = 0,
		InvalidInput = 1,
		BufferTooSmall = 2
	}
}
