/*
 * Which scanner's points the dual-scan geometry dialog shows.
 */
namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.FixDualScanGeometry;

public enum FixDualScanDisplayMode
{
    BothDevices,
    TopDeviceOnly,
    BottomDeviceOnly,
}
