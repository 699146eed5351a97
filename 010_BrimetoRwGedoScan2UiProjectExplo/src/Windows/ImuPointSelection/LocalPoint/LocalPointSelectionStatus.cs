/*
 * The result of picking one target in the local (scanner) point cloud.
 */
namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.LocalPoint;

public enum LocalPointSelectionStatus
{
    NoPointSelected,
    ValidPoint,
    NotEnoughPoints,
    NotPlanar,
    BadReflection,
    LowCorrespondence,
    ShapeDetectionFailed,
}
