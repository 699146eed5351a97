/*
 * The stages of the IMU point selection dialog. Forward and back step through the first three;
 * the scanner calibration check stands apart and is reached by naming it as the command
 * parameter, so stepping from confirmation finds no next stage.
 */
namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic;

public enum ImuPointSelectionStage
{
    PointPicking,
    RefPointCheck,
    ConfirmSynchronization,
    ScannerCalibrationCheck = 10,
}
