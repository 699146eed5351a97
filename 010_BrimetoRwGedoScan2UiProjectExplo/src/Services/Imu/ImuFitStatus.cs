/*
 * The result of fitting the IMU trajectory to the picked fix points.
 */
namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services.Imu;

public enum ImuFitStatus
{
    Ok,
    Successful,
    NoData,
    NoCoordinates,
    PointsToClose,
    GlobalLocalMismatch,
    Failed,
}
