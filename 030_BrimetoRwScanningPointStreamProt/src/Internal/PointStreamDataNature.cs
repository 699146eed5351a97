/*
 * Byte codes for section contents; values 0 to 4 match the section positions the Snappy decoder
 * expects.
 */
namespace Brimeto.Rw.Scanning.PointStreamProtocol.Internal
{
	internal enum PointStreamDataNature : byte
	{
		DistanceFloat = 0,
		IntensityUshort = 1,
		VerticalAngleFloat = 2,
		HorizontalAngleFloat = 3,
		FilterTag = 4,
		RailwayFullDataLossy = 128
	}
}
