/*
 * Collects one LineExportSummary per exported line in an observable collection, so a bound list
 * grows as each line is added. Add only forwards its arguments to the LineExportSummary
 * constructor, which derives the status and flags.
 */
using System.Collections.ObjectModel;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ObjectRegistrationTool.LineExportDialog
{
    public class ExportSummaryViewModel : ViewModelBase
    {
        public ExportSummaryViewModel()
        {
            ExportSummaries = new ObservableCollection<LineExportSummary>();
        }

        public ObservableCollection<LineExportSummary> ExportSummaries { get; }

        public void Add(int nVertices, int pointExportsFailed, LineExportStatus status, string lineName)
        {
            ExportSummaries.Add(new LineExportSummary(nVertices, pointExportsFailed, status, lineName));
        }
    }
}
