/*
 * Storage codes; Cumulative sections hold increments that the decoder sums point by point.
 */
namespace Brimeto.Rw.Scanning.PointStreamProtocol.Internal
{
	internal enum PointStreamDataStrategy : byte
	{
		Absolute = 0,
		Cumulative = 1,
		LossyCumulative = 2
	}
}
