/*
 * The processing command that asked CopyDataTask to copy a measurement before it runs.
 */
namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Measurements.Copy;

public enum CommandType
{
    Copy,
    Preprocessing,
    Synchronization,
}
