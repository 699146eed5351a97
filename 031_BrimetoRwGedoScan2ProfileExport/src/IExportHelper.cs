/*
 * Defines the common contract of the export helpers: a replace-file mode plus single and batch
 * export calls that take the same entry, section and settings identifiers and report success as a
 * bool.
 */
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Wpf.Core.Windows.ConfirmFileReplace;

namespace Brimeto.Rw.GedoScan2.Profile.Export
{
    public interface IExportHelper
    {
        ReplaceFileMode ReplaceFileMode { get; set; }
        bool ExportSingleFile(string exportEntryName, ScanSection scanSection, long exportEntryID, long settingsID);

        bool BatchExport(string groupName, string exportEntryName, ScanSection scanSection, long exportEntryID, long settingsID, bool save = false);
    }
}
