/*
 * Orders import entries by the numeric DataStatus value first and then by
 * AlphanumericStringComparer.CompareStrings on UniqueMeasurementName.
 */
using System.Collections;
using System.Collections.Generic;
using Brimeto.Rw.Core.Sorting;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.RawDataImport
{
    public class RawDataImportEntryComparer : IComparer, IComparer<RawDataImportEntryViewModel>
    {
        public int Compare(object x, object y)
        {
            return Compare(x as RawDataImportEntryViewModel, y as RawDataImportEntryViewModel);
        }

        public int Compare(RawDataImportEntryViewModel x, RawDataImportEntryViewModel y)
        {
            if (x.Status != y.Status)
            {
                // The enum values are subtracted, so NewScans (0) sorts before ExistingMeasurement
                // (1), which sorts before Empty (10).
                return (int)x.Status - (int)y.Status;
            }

            return AlphanumericStringComparer.CompareStrings(x.UniqueMeasurementName, y.UniqueMeasurementName);
        }
    }
}
