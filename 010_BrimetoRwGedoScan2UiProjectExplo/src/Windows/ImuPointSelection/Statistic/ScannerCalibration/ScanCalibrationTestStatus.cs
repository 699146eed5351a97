/*
 * The outcome of a scanner calibration cross-check; the converter picks its icon from it.
 */
namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.ScannerCalibration;

public enum ScanCalibrationTestStatus
{
    Ok,
    Warning,
    Error,
    Incomplete,
}
