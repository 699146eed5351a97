/*
 * Lists the choices for how registered lines are exported.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ObjectRegistrationTool.LineExportDialog;

public enum LineExportMode
{
    CoordinateList,
    Polyline,
    RegisteredPoints,
    PlatformReport,
}
