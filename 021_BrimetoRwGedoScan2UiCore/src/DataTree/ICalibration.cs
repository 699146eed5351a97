/*
 * Exposes the name of a calibration node in the data tree.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

public interface  ICalibration
{
    string CalibrationName { get; }
}
