/*
 * Imports raw trolley and scanner data chosen in the import dialog. Each entry is checked for a
 * plausible cant base and gauge, then mapped to a measurement node by its unique name through
 * MeasurementsService.GetOrAdd. It is queued as an ImportRawDataJob unless that measurement
 * already has a background job.
 */
using System;
using System.Linq;
using System.Windows;
using log4net;
using Brimeto.Rw.Core.Devices.Trolleys;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.RawDataImport;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.RawDataImport;
using Brimeto.Rw.IO.IniFiles.Scanners;
using Brimeto.Rw.IO.Trolley.Items;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using TrolleyMeasurement = Brimeto.Rw.IO.Trolley.Items.TrolleyMeasurement;
using Brimeto.Rw.Wpf.Core;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands
{
    /// <summary>
    /// Command that triggers the import of raw data. Is attached to the ImportRawData Button.
    /// </summary>
    public class ImportRawDataCommand : CommandBase
    {
        public ImportRawDataCommand()
        {
            ListenToAppArmorChanges();
        }

        public override bool CanExecute(object parameter)
        {
            return AppArmor.Check(201U);
        }

        protected override void DoExecute(object parameter)
        {
            var dialog = new RawDataImportDialog(Application.Current.MainWindow);
            var result = dialog.ShowDialog() ?? false;
            if (!result)
            {
                return;
            }

            // Get actual view model from dialog
            RawDataImportViewModel vm = dialog.ViewModel;
            // Get all models that went through processing
            var measurementsCheckedForImport = vm.MeasurementsCheckedForImport.ToArray();
            Logger.InfoFormat("Importing {0} measurements from project='{1}' and SD='{2}'", measurementsCheckedForImport.Length, vm.GedoProjectDirectory, vm.ScansDirectory);
            // Sorting fixes the order in which jobs are queued, and the queue runs them one after
            // another.
            Array.Sort(measurementsCheckedForImport, new RawDataImportEntryComparer());
            foreach (RawDataImportEntryViewModel importVm in measurementsCheckedForImport)
            {
                // Entries the user rejects after a gauge warning are skipped; the remaining
                // entries still import.
                if (!CheckForWeirdValues(importVm))
                    continue;

                // Create or get measurement nodes according to RawData selection
                MeasurementNodeViewModel measurement = MeasurementsService.GetOrAdd(importVm.UniqueMeasurementName);
                // When there is a background job we shall alert the user.
                if (measurement.BackgroundJob != null)
                {                        // Message translation
                    string windowTitle = Localizer.Get("MeasurementIsBusyDialog/Title");
                    MessageBoxResult acceptButton = MessageBoxResult.OK;
                    if (Dialogs.Show(Localizer.Get("MeasurementIsBusyDialog/FormattedMessage", measurement.Header, measurement.BackgroundJob),
                                             windowTitle, MessageBoxButton.OKCancel, MessageBoxImage.Error) != acceptButton)
                    {
                        return;
                    }
                }
                else
                {
                    // Enqueue the job. The jobs are processed serially and run after each other.
                    JobQueues.Enqueue(new ImportRawDataJob(measurement, importVm));
                }
            }
        }

        /// <summary>
        /// Returns false only when the values look implausible and the user answers No. It returns
        /// true when the values pass, when the user accepts them, or when reading them throws. The
        /// cant base is the scan geometry's TrolleyGaugeAdapterDq plus 1, and the gauge comes from
        /// the first TrolleyMeasurement item of the trolley data.
        /// </summary>
        private bool CheckForWeirdValues(RawDataImportEntryViewModel importVm)
        {
            // Check for faulty cal-info: Gauge and CantBase
            try
            {
                Brimeto.Rw.Core.Devices.Scanners.ScanGeometry scanGeometry = ScanGeometryReader.Read(importVm.Measurement.ScannerFilename);
                TrolleyMeasurement tlm = importVm.Measurement.TrolleyData.Items.OfType<TrolleyMeasurement>().First();
                double cantBase = scanGeometry.TrolleyGaugeAdapterDq + 1;
                double gauge = tlm.Gauge;

                // Both values must lie strictly between 0.55 and 1.9, and GaugeCheck must report
                // Ok. For example, a Dq of 0.435 gives a cant base of 1.435, which is inside the
                // range, and the result then depends on GaugeCheck. The non-short-circuit &
                // evaluates every part, so GaugeCheck is always constructed.
                bool areValuesOk = (0.55 < cantBase && cantBase < 1.9)
                    & (0.55 < gauge && gauge < 1.9)
                    & new GaugeCheck(gauge, cantBase).State == GaugeCheck.GaugeCheckState.OK;
                if (!areValuesOk)
                {
                    // The warning shows both values formatted in the user's distance display
                    // units.
                    UnitDisplayStyle displayStyle = UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.Distance);
                    string windowTitle = importVm.UniqueMeasurementName;
                    MessageBoxResult yesButton = MessageBoxResult.Yes;
                    if (Dialogs.Show(Localizer.Get("RawDataImportDialog/InvalidGaugeValuesDetected", displayStyle.FormatWithUnit(cantBase), displayStyle.FormatWithUnit(gauge)),
                                             windowTitle, MessageBoxButton.YesNo, MessageBoxImage.Warning) != yesButton)
                    {
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                // A failure to read the geometry file is only logged, as is trolley data with no
                // TrolleyMeasurement item (where First throws). In both cases the entry is still
                // imported.
                Logger.Error("failed to check gauge or cant-base values", e);
            }

            return true;
        }
    }
}
