/*
 * The file formats ExportTrackCommand writes a track to; the context menu passes one as the
 * command parameter.
 */
namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Tracks;

public enum ExportTrackFormat
{
    AlmostCompleteTrack,
    DbFormat,
    GaugeCantAndTwist,
    GedoTrackDataFile,
    GedoTrackBinary,
    Dxf,
    D1D2,
    TrackDistance,
    UserDefined,
}
