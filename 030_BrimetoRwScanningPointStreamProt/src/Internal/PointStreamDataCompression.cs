/*
 * Byte codes for section compression; the Snappy decoder accepts only Snappy.
 */
namespace Brimeto.Rw.Scanning.PointStreamProtocol.Internal
{
	internal enum PointStreamDataCompression : byte
	{
		None = 0,
		Snappy = 1,
		Zip = 2,
		Lz4 = 3
	}
}
