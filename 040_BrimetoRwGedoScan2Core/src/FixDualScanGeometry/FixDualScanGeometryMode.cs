/*
 * Picks keeping the top or bottom scan geometry while fixing the other, or fixing both;
 * KeepTopFixBottom is the implicit zero default.
 */
namespace Brimeto.Rw.GedoScan2.Core.FixDualScanGeometry
{
	public enum FixDualScanGeometryMode
	{
		KeepTopFixBottom,
		KeepBottomFixTop,
		FixBothMixedMode,
		// the names the correction window uses: Undefined leaves the top, Single leaves the bottom
		Undefined = KeepTopFixBottom,
		Single = KeepBottomFixTop,
		Both = FixBothMixedMode
	}
}
