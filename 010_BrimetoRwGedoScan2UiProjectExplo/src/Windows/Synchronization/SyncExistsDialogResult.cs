/*
 * The answer of SyncDataAlreadyExistsDialog when a measurement already holds processed data.
 */
namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Synchronization;

public enum SyncExistsDialogResult
{
    Cancel,
    NewMeasurement,
    ReplaceExisting,
    StoreIntoNewMeasurement,
}
