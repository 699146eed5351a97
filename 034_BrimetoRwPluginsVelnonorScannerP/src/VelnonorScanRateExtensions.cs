/*
 * Maps a scan rate to points per second as multiples of 122000, so SR_4 gives 488000. Any other
 * value, including SR_Unknown, yields NaN instead of throwing.
 */
namespace Brimeto.Rw.Plugins.VelnonorScannerPlugin
{
	public static class VelnonorScanRateExtensions
	{
		/// <summary>
		/// See http://www.velnonor.com/en-us/products/3d-surveying-layout-and-construction/velnonor-focus-3d-x330/velnonor-focus-3d-x330
		/// Under 'Scan Details'
		/// </summary>
		public static double ToPps(this VelnonorScanRate fsr)
		{
			switch (fsr)
			{
				case VelnonorScanRate.SR_1:
					return 122000;
				case VelnonorScanRate.SR_2:
					return 2*122000;
				case VelnonorScanRate.SR_4:
					return 4*122000;
				case VelnonorScanRate.SR_8:
					return 8*122000;
				default:
					return double.NaN;
			}
		}
	}
}
