/*
 * The ways a track's chainage can be defined in the chainage line tool; each mode reports one.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.Shared;

public enum ChainageLineToolMode
{
    MeasuredTrajectory,
    MeasuredTrajectoryDesignChainage,
    ManualStationEquations,
    ManualScalePoints,
    Design,
}
