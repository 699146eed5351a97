/*
 * Exports a calibration result to a scanner geometry file the user picks in a save dialog. If the
 * file is new, or either geometry lacks configuration names, the result is written over it
 * outright. Otherwise the file is read, TryMerge applies the result's devices onto the matching
 * entries of that loaded geometry, and only on success is the old file moved to a timestamped
 * backup before the updated geometry is written back. Any failed compatibility check shows an
 * error box and leaves the file untouched.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Calibrations;
using Brimeto.Rw.IO.IniFiles.Scanners;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Calibrations
{
    /// <summary>
    /// Exports a scanner calibration as legacy scanner geometry file.
    /// </summary>
    public class ExportCalibrationCommand : CommandBase
    {
        /// <summary>
        /// The calibration node that supplies both the result to export and the name used for the
        /// default file name.
        /// </summary>
        private readonly CalibrationNodeViewModel _calibration;

        public ExportCalibrationCommand(CalibrationNodeViewModel calibration)
        {
            _calibration = calibration;

            // CanExecute depends on CalibrationResult, which is why the command listens on that
            // property of the node.
            ListenOn<CalibrationNodeViewModel, ScanGeometry>(
                calibration,
                vm => vm.CalibrationResult);

            ListenToAppArmorChanges();
        }

        public ScanGeometry CalibrationResult
        {
            get { return _calibration.CalibrationResult; }
        }

        public override bool CanExecute(object parameter)
        {
            // Requires AppArmor.Check(201u) to pass and a result to exist; without a result there
            // is nothing to write.
            return(AppArmor.Check(201u) && CalibrationResult != null);
        }

        protected override void DoExecute(object parameter)
        {
            ScanGeometry existing;
            ScanGeometry calibrationResult = CalibrationResult;

            // Read once into a local and checked again, because the node's result can be null even
            // if the command was invoked.
            if (calibrationResult == null)
            {
                return;
            }

            // The default name is the calibration name plus ".geo", offered in the default export
            // folder.
            string defaultFileName = _calibration.CalibrationName + ".geo";
            string fullFileName;
            bool? success = Dialogs.SaveFile(
                "Scanner Geometry|*.geo",
                defaultFileName,
                ExportDialog.GetDefaultExportFolder(),
                out fullFileName);

            // A null or false result from the dialog means cancel, so nothing is written.
            if (success != true)
            {
                return;
            }

            if (!File.Exists(fullFileName) || IsLegacy(calibrationResult))
            {
                // either it doesn't exist, which also means there is no backup needed,
                // or this ScanGeometry doesn't contain a device configuration at all,
                // so blindly overwrite it.
                ScanGeometryWriter.Write(calibrationResult, fullFileName);
            }
            else
            {
                // there is already something, try to merge into the existing one
                existing = ScanGeometryReader.Read(fullFileName);

                // Writing over it is also the path taken when the existing file cannot be merged
                // because its entries carry no names.
                if (IsLegacy(existing))
                {
                    // no device names means we can't check if the device configurations are compatible,
                    // therefore blindly overwrite it.
                    ScanGeometryWriter.Write(calibrationResult, fullFileName);
                    return;
                }

                Logger.Info("try to merge calibration calibration results '" +
                            string.Join(", ", calibrationResult.Devices.Select(s => s.ConfigName)) + "' into " +
                            fullFileName);

                // When TryMerge returns false, the user has already been shown an error and the
                // file on disk stays as it was; an InvalidDataException from TryMerge also leaves
                // it unchanged, since it is thrown before the move.
                if (TryMerge(existing, calibrationResult))
                {
                    Logger.Info("success, create backup and store updated file");

                    //Move the original file to a .old file
                    FileInfo oldFileInfo = new FileInfo(fullFileName);
                    // The backup keeps the folder and base name and swaps the last occurrence of
                    // the extension for a second-precision timestamp plus ".old", so "cal.geo"
                    // becomes "cal.<yyMMddHHmmss>.old".
                    string oldFileName = fullFileName.ReplaceLastOccurrence(
                        oldFileInfo.Extension,
                        $".{DateTimeOffset.Now:yyMMddHHmmss}.old");

                    // The original is moved before the new file is written, so if the write fails
                    // the previous content survives in the backup; FileInfo.MoveTo throws if a
                    // backup with the same timestamp already exists.
                    oldFileInfo.MoveTo(oldFileName);

                    //save the updated file with meta info
                    ScanGeometryWriter.Write(existing, fullFileName);
                    // The message lists the merged geometry, not only the exported result, so it
                    // shows every calibrated configuration in the file.
                    ShowSuccessMessageBox(existing);
                }
            }
        }

        /// <summary>
        /// A ScanGeometry is legacy if
        /// <see cref="ScanGeometry.Devices"/> has no
        /// <see cref="ScanGeometryDevice.ConfigName"/> or
        /// <see cref="IReadOnlyList{ScanGeometryDevice}"/> has
        /// no<see cref="ScanGeometryDevice.ConfigName"/>.
        /// </summary>
        /// <param name="g">The <see cref="ScanGeometry"/> to check.</param>
        /// <returns>If the given scan geometry is legacy.</returns>
        private static bool IsLegacy(ScanGeometry g)
        {
            // names must be exported (and exist), therefore it makes
            // no sense to check if we could merge this geometry with an existing one!
            return(g.Devices.Any(a => a.ConfigName == null) || g.Configurations?.Any(a => a.ConfigName == null) != false);
        }

        /// <summary>
        /// Returns true only if at least one named configuration was updated and no compatibility
        /// check failed; updates are applied to existing in memory, and the caller writes it only
        /// on true, so a failure part-way through discards earlier updates.
        /// </summary>
        private bool TryMerge(ScanGeometry existing, ScanGeometry calibrationResult)
        {
            // The whole geometry must match first; the warning text suggests this covers the tower
            // and trolley setup, and a mismatch aborts before any device is touched.
            if (!existing.IsSimilarTo(calibrationResult, false, false))
            {
                Logger.Warn("existing geometry incompatible (tower|trolley)");
                ShowIncompatibleGeometryMessageBox();
                return false;
            }

            bool updated = false;

            foreach (ScanGeometryDevice deviceConfig in calibrationResult.Devices)
            {
                string cfgName = deviceConfig.ConfigName;
                ScanGeometryDevice existingConfig =
                    existing.Configurations.FirstOrDefault(f => f.ConfigName == cfgName);

                // A device with no matching configuration is skipped, not treated as an error; if
                // every device is skipped, updated stays false.
                if (existingConfig == null)
                {
                    Logger.Warn($"existing file has no entry for '{cfgName}'");
                    continue;
                }

                if (!existingConfig.IsSimilarTo(deviceConfig))
                {
                    Logger.Warn($"existing geometry incompatible ({cfgName})");
                    ShowIncompatibleGeometryMessageBox();
                    // One incompatible configuration stops the merge, even if earlier devices in
                    // the loop were already applied.
                    return false;
                }

                Logger.Info($"updating '{cfgName}'");
                existingConfig.ApplyCalibration(deviceConfig);
                updated = true;

                // when there is a current device configuration with the same name,
                // update it, if it is an exact match.
                ScanGeometryDevice activeDevice = existing.Devices.FirstOrDefault(f => f.ConfigName == cfgName);

                // An active device with the same name must match too; a mismatch here is thrown
                // rather than shown, because the stored configuration just passed the same check.
                if (activeDevice != null)
                {
                    if (!activeDevice.IsSimilarTo(deviceConfig))
                    {
                        throw new InvalidDataException($"inconsistent configuration '{cfgName}'");
                    }

                    Logger.Info($"updating '{cfgName}' (active device)");
                    activeDevice.ApplyCalibration(deviceConfig);
                }
            }

            if (!updated)
            {
                Logger.Warn("no configuration was updated");
                // The message box helper always returns false, so this reports failure after
                // telling the user.
                return ShowIncompatibleGeometryMessageBox();
            }

            return true;
        }

        private static string LocalizedDialogTitle => Localizer.Get("ExportCalibrationDialog/Title");

        private static string LocalizedMergeSuccessMessage => Localizer.Get("ExportCalibrationDialog/MergeSuccessMessage");

        private static string LocalizedMessageGeometryIncompatible =>
            Localizer.Get("ScanCalibrationDialog/ErrorGeometryIncompatibleMessage");

        private static string LocalizedConfigurationName(ScanGeometryDevice cfg)
        {
            // Blank names show as "?"; others are looked up as "ScanGeometryConfigName/<name>".
            return string.IsNullOrWhiteSpace(cfg.ConfigName) ? "?" : Localizer.Get($"ScanGeometryConfigName/{cfg.ConfigName}");
        }

        private static bool ShowIncompatibleGeometryMessageBox()
        {
            Dialogs.Show(LocalizedMessageGeometryIncompatible,
                LocalizedDialogTitle, MessageBoxButton.OK, MessageBoxImage.Error);

            return false;
        }

        private static void ShowSuccessMessageBox(ScanGeometry existing)
        {
            StringBuilder infoMessage = new StringBuilder();

            infoMessage.AppendLine($"{LocalizedMergeSuccessMessage}");
            infoMessage.AppendLine();

            // Only calibrated configurations are listed, newest calibration date first, with equal
            // dates ordered by DeviceId.
            foreach (ScanGeometryDevice cfg in existing.Configurations.Where(w => w.IsCalibrated())
                                                       .OrderByDescending(o => o.ScannerCalibrationDate)
                                                       .ThenBy(o => o.DeviceId))
            {
                // write date and full configuration name
                infoMessage.Append(cfg.ScannerCalibrationDate.ToShortDateString());
                infoMessage.Append(' ');
                infoMessage.AppendLine(LocalizedConfigurationName(cfg));
            }

            Dialogs.Show(infoMessage.ToString(), LocalizedDialogTitle);
        }
    }
}
