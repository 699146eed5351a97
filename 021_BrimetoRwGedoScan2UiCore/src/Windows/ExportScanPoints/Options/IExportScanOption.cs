/*
 * One option of a scan export format, shown in the export options dialog; the dialog listens to
 * its changes (HasErrors) to enable OK.
 */
using System.ComponentModel;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Windows.ExportScanPoints.Options {
    public interface IExportScanOption : INotifyPropertyChanged {
    }
}
