/*
 * The answer of SyncDataAlreadyExistsDialog when a measurement already holds processed data. The
 * dialog's StoreIntoNewMeasurement is the NewMeasurement the preprocessing command copies for.
 */
namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Synchronization;

public enum SyncExistsDialogResult
{
    Cancel,
    NewMeasurement,
    ReplaceExisting,
    StoreIntoNewMeasurement = NewMeasurement,
}
