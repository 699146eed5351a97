/*
 * The result of adding a picked point to the IMU fit.
 */
namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services.Imu;

public enum PointSelectionStatus
{
    ValidPoint,
    PointAlreadyInList,
    PointsToClose,
    FitFailed,
}
