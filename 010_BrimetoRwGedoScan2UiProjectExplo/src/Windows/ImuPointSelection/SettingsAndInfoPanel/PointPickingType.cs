/*
 * How a target is picked in the point map: checkerboard detection, a plain click or a sphere fit.
 */
namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.SettingsAndInfoPanel;

public enum PointPickingType
{
    CheckerBoard,
    DirectSelection,
    Sphere,
}
