/*
 * How much of a measurement a delete removes. The order matters: DeleteMeasurementTask deletes
 * preprocessed data for every level up to PreProcessedAndSynchronized and raw data for All only.
 */
namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Measurements;

public enum DeletionLevel
{
    All,
    PreProcessedAndSynchronized,
    Synchronized,
}
