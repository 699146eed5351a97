/*
 * The state of one point's statistics in the IMU direct processing dialog.
 */
namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuDirectProcessing;

public enum StaticsErrorState
{
    AllFine,
    FitFailed,
    PointDuplication,
}
