/*
 * What a calibration node holds after TryLoad; the converter picks its icon from it.
 */
namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Calibrations;

public enum CalibrationNodeStatus
{
    Empty,
    HasCalibrationResult,
    HasSynchronizedScans,
    HasWarnings,
}
