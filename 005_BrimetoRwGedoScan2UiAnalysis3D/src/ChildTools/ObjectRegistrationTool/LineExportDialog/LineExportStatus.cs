/*
 * Lists the results a line export can report, from success to an unclassified failure.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ObjectRegistrationTool.LineExportDialog;

public enum LineExportStatus
{
    Success,
    TrackNotFound,
    FailedToProjectPoints,
    Unknown,
}
