/*
 * Gives the designer a filled-in import view model so the grid and column editors render without a
 * file. It has three metric columns (one unused, one gauge, one right-positive cant) and a
 * header-like first row.
 */
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.Enums;

// ReSharper disable once CheckNamespace
namespace Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.Internal
{
    internal class DesignTimeImportGenericCsvViewModel : ImportGenericCsvViewModel
    {
        public DesignTimeImportGenericCsvViewModel()
        {
            // Column 0 keeps the default Unused usage, so it shows an unassigned column.
            Columns =
            [
                new ImportColumn(0, DistanceUnitSystem.Metric),
                new ImportColumn(1, DistanceUnitSystem.Metric) { ImportColumnUsage = ImportColumnUsage.Gauge },
                new ImportColumn(2, DistanceUnitSystem.Metric) { ImportColumnUsage = ImportColumnUsage.CantPositiveOnTheRight }
            ];

            DisplayContent =
            [
                new ImportDataRow(["a", "b", "c"]),
                new ImportDataRow(["1.2355", "3.652", "1"]),
                new ImportDataRow(["1.2355", "3.2234", "2"]),
                new ImportDataRow(["1.2355", "3.111", "3"]),
                new ImportDataRow(["1.2355", "3.222", "4"]),
            ];

            ColumnSeparator = ColumnSeparator.Space;
            StartImportAtRow = 2;
            // A reference gauge of 0.95 below a base cant of 1.05 satisfies the validator's
            // cross-field rules.
            ReferenceGauge = 0.95;
            BaseCant = 1.05;
        }
    }
}
