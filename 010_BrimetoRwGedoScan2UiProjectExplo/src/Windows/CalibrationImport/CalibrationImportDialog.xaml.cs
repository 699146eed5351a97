/*
 * Hosts the calibration import wizard. The constructor makes the main window the owner and creates
 * the view model with this window. It subscribes to DialogFinished, which closes the dialog with a
 * true result. Afterwards callers read Measurements and CalibrationReferencePoints, the reference
 * points the view model reports as valid.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.RawDataImport;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Measurements;
using Brimeto.Rw.IO.CsvFiles.ReferencePoints;
using Brimeto.Rw.IO.GedoRecTrackData;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport;

/// <summary>
/// Interaction logic for CalibrationImportDialog.xaml
/// </summary>
public partial class CalibrationImportDialog
{
    public CalibrationImportDialog()
    {
        this.InitializeComponent();
        Owner = Application.Current.MainWindow;
        ViewModel = new CalibrationImportViewModel(this);
        DataContext = ViewModel;
        ViewModel.DialogFinished += ViewModelOnDialogFinished;
    }

    public CalibrationImportViewModel ViewModel { get; }

    /// <summary>
    /// Computed lazily on each enumeration: every measurement is paired with its assigned track's
    /// final data, derived from that measurement's trolley synchronization items.
    /// </summary>
    public IEnumerable<(RawDataImportEntryViewModel LoadedData, RecTrackData FinalData)> Measurements
    {
        get
        {
            foreach (var vm in ViewModel.CalibrationTracks.Measurements)
            {
                var raw = vm.RawData;
                var ft = vm.AssignedTrack.GetFinalData(raw.Measurement.TrolleyData.SynchronizationItems);

                yield return (raw, ft);
            }
        }
    }

    public IEnumerable<ReferencePoint> CalibrationReferencePoints => ViewModel.CalibrationRefPoints.ValidReferencePoints;

    private void ViewModelOnDialogFinished(object sender, EventArgs e)
    {
        DialogResult = true;
        // Detaches after closing so the handler cannot run a second time.
        ViewModel.DialogFinished -= ViewModelOnDialogFinished;
    }
}
