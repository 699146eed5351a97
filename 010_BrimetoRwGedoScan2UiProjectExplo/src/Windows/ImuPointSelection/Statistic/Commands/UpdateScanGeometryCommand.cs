/*
 * Applies a scan geometry derived from the selected point pair of the scanner calibration check.
 * The command can run only when it gets a Window as its parameter, an update is recommended, and a
 * selected pair exists whose status is not Incomplete. Running it builds the pseudo-calibrated
 * geometry and offers to save a dated copy. It then closes the dialog and loads the geometry into
 * the IMU measurement node. Last, it starts preprocessing on the project's measurement node with
 * the same header, but only if the IMU node has no child nodes.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.ScannerCalibration;
using Brimeto.Rw.IO.IniFiles.Scanners;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.Commands
{
   internal class UpdateScanGeometryCommand : CommandBase
   {
      private readonly ImuPointSelectionDialogViewModel _vm;

      public UpdateScanGeometryCommand(ImuPointSelectionDialogViewModel main)
      {
         _vm = main ?? throw new ArgumentNullException(nameof(main));

         // Makes the command re-check whether it can run whenever IsScanGeometryUpdateRecommended
         // changes on the calibration check.
         ListenOn(
            main.ScannerCalibrationCheck,
            vm => vm.IsScanGeometryUpdateRecommended);
      }

      public ScannerCalibrationCheckViewModel ScannerCalibrationCheck => _vm.ScannerCalibrationCheck;

      public ScanCalibrationTest SelectedPair => ScannerCalibrationCheck.SelectedPointPair;

      public override bool CanExecute(object parameter)
      {
         // The parameter must be the dialog window, because DoExecute uses it as the owner of the
         // prompts and then closes it.
         if (!(parameter is Window))
         {
            return false;
         }

         return ScannerCalibrationCheck.IsScanGeometryUpdateRecommended && SelectedPair != null && SelectedPair.Status != ScanCalibrationTestStatus.Incomplete;
      }

      protected override void DoExecute(object parameter)
      {
         if (!(parameter is Window parentWindow))
         {
            return;
         }

         // The CanExecute guards are repeated here, so a direct call with no pair or an incomplete
         // pair does nothing.
         var scanCalibrationTest = SelectedPair;

         if (scanCalibrationTest == null || scanCalibrationTest.Status == ScanCalibrationTestStatus.Incomplete)
         {
            return;
         }

         var calibratedGeo = scanCalibrationTest.CreatePseudoCalibratedScanGeometry();

         AskUserToSaveExtraCopy(calibratedGeo, parentWindow);

         // The window is closed only after the save prompt and file dialog, because both use it as
         // their owner window. The calibration is loaded whatever the user answered.
         parentWindow.Close();

         var rootNode = _vm.GetImuMeasurementNode();
         rootNode.LoadCalibrationCommand.Execute(calibratedGeo);

         // Measurement nodes are matched to the IMU node by Header alone. If several share that
         // header, the first one is used.
         var preprocessNode = ProjectExplorerTool.Instance
            .MeasurementsRootNode
            .GetMeasurementNodes()
            .FirstOrDefault(nodeVm => nodeVm.Header == rootNode.Header);

         // Preprocessing is skipped when the IMU node already has child nodes or when no
         // measurement node has a matching header.
         if (rootNode.Nodes.Count > 0 || preprocessNode == null)
            return;

         preprocessNode.PreprocessingCommand.Execute(null);
      }

      private static void AskUserToSaveExtraCopy(ScanGeometry calibratedGeo, Window window)
      {
         var title = Localizer.Get("ImuPointSynchronizationDialog/SaveScanGeoCopyDialogTitle");
         var question = Localizer.Get("ImuPointSynchronizationDialog/SaveScanGeoCopyDialogQuestion");
         var result = Dialogs.Show(question, title, MessageBoxButton.YesNo, MessageBoxImage.Question, window);

         if (result != MessageBoxResult.Yes)
            return;

         var date = DateTimeOffset.Now;
         // The name is the current local date in yyyy-MM-dd form, then a space, the scanner type
         // and ".geo". This is only the name proposed in the save dialog.
         var fileName = string.Format(NumberFormatInfo.InvariantInfo, "{0:yyyy-MM-dd} {1}.geo", date, calibratedGeo.ScannerType);

         var dir = GedoScan2Project.Current.CalibrationDirectory;

         // If the user cancels the file dialog, nothing is written.
         if (!Dialogs.SaveFile("Scan Geometry|*.geo", fileName, dir, out var file, window))
            return;

         ScanGeometryWriter.Write(calibratedGeo, file);
      }
   }
}
