/*
 * Lists which track, if any, registered points are exported against.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ObjectRegistrationTool.LineExportDialog;

public enum RegisteredPointExportMode
{
    WithoutTrack,
    TrackAtRegistrationTime,
    NewTrack,
}
