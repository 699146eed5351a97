/*
 * Exports 2D profile sections to DXF, WinLue, Elronor or ClearRoute files, either singly or as a
 * batch. DoExecute first asks for a target: a WinLue file name of exact length, or a folder for
 * the other formats. It then collects the entries, which are the selected ones in the project
 * explorer, or all entries of one group when the parameter is a group ID. A helper matching the
 * export type gets each entry's full section, the successes are counted, and a message box reports
 * the result.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.RegisteredPoints;
using Brimeto.Rw.GedoScan2.Profile.Export;
using Brimeto.Rw.GedoScan2.Profile.Export.ElroNor;
using Brimeto.Rw.GedoScan2.Profile.Export.ClearRoute;
using Brimeto.Rw.GedoScan2.Profile.Export.Dxf;
using Brimeto.Rw.GedoScan2.Profile.Export.WinLue;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Core.Settings;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Export2D;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Windows;
using ConfirmFileReplace = Brimeto.Rw.Wpf.Core.Windows.ConfirmFileReplace;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Export2D;

public class ExportFilesCommand : CommandBase
{
    /// <summary>
    /// Chooses BatchExport over ExportSingleFile, sets the WinLue name length, passes the group ID
    /// to the DXF helper and skips the WinLue overwrite question.
    /// </summary>
    private readonly bool _isBatchExport;
    private readonly ExportType _exportType;

    public ExportFilesCommand(
        ExportType exportType,
        bool isBatchExport = false)
    {
        _isBatchExport = isBatchExport;
        _exportType = exportType;
    }


    public override bool CanExecute(object parameter)
    {
        // License rule shared with the delete commands: the generation flag always, plus the
        // format flag for WinLue, Elronor and ClearRoute.
        return _exportType switch
        {
            ExportType.WinLue => AppArmor.Check((uint)AppArmorFlags.GENERATE_MODEL_3D) &&
                                 AppArmor.Check((uint)AppArmorFlags.EXPORT_WINLUE),
            ExportType.DanishElronor => AppArmor.Check((uint)AppArmorFlags.GENERATE_MODEL_3D) &&
                                            AppArmor.Check((uint)AppArmorFlags.EXPORT_ELRONOR),
            ExportType.DanishClearRoute => AppArmor.Check((uint)AppArmorFlags.GENERATE_MODEL_3D) &&
                                           AppArmor.Check((uint)AppArmorFlags.EXPORT_CLEARANCE_GAUGING_RESULTS),
            _ => AppArmor.Check((uint)AppArmorFlags.GENERATE_MODEL_3D)
        };
    }

    protected override async void DoExecute(object parameter)
    {
        string? folderPath = null;

        var fileName = string.Empty;

        if (_exportType == ExportType.WinLue)
        {
            // The name must have exactly this length: 6 for a single export, 8 in batch mode.
            var filenameMaxLength = 6;

            if (_isBatchExport) filenameMaxLength = 8;

            if (!ExportDialog.ExportFileWithExactLength("WinLue File|*.lue", "Export.lue", out fileName,
                    filenameMaxLength,
                    Localizer.Get("Common/ExactFileNameLengthError/Message", filenameMaxLength),
                    Localizer.Get("Common/ExactFileNameLengthError/Header"))) return;

            // For a single export the check looks for the name with 00 before the extension, for
            // example Export.lue becomes Export00.lue. Answering No stops the export.
            if (!_isBatchExport && File.Exists(fileName.Replace(".lue", "00.lue")) &&
                MessageBox.Show(Localizer.Get("Profile2D/ExportCommand/WinLueFileAlreadyExists",
                        fileName.Replace(".lue", "00.lue")),
                    Localizer.Get("Common/Error"), MessageBoxButton.YesNo, MessageBoxImage.Information) ==
                MessageBoxResult.No) return;

            // The WinLue helper takes no folder, so this path only feeds the final success
            // message.
            folderPath = Path.GetDirectoryName(fileName);
        }
        else
        {
            // The other formats write into a chosen folder; cancelling the folder dialog ends the
            // command.
            if (!ExportDialog.SetExportFolder(out folderPath)) return;
        }

        var filesSaved = 0;

        var filenamePrefix = string.Empty;

        var exportEntries = GetSelectedExportNodes();

        // Stays 0, and the prefix stays empty, when the parameter is not a group ID.
        var exportGroupID = 0L;

        // A long parameter means group export. It replaces the selection with all entries of that
        // group and uses the group header as the file name prefix. First requires a group with
        // that ID to exist.
        if (parameter is long)
        {
            var exportGroupId = (long)parameter;

            exportGroupID = exportGroupId;

            exportEntries = GetExportEntriesByGroup(exportGroupId);

            var exportGroup =
                ProjectExplorerTool.Instance.Exports2DNode.ExportGroups.First(w =>
                    w.ExportGroupID.Equals(exportGroupID));

            filenamePrefix = exportGroup.Header;
        }

        IExportHelper exportHelper;

        switch (_exportType)
        {
            case ExportType.DXF:
                // Only the batch DXF helper gets the group ID; both variants use the same color
                // settings, with red as the fixed fourth color.
                var dxfExportHelper = _isBatchExport
                    ? new DxfExportHelper(folderPath, ProfileService.CommonExportDirectory,
                        BaseSettings<ColorSettings>.Instance.Profile2DClearanceColor, System.Drawing.Color.Red,
                        BaseSettings<ColorSettings>.Instance.Profile2DPolyLineColor,
                        BaseSettings<ColorSettings>.Instance.Profile2DDimensioningColor,
                        exportGroupID)
                    : new DxfExportHelper(folderPath, ProfileService.CommonExportDirectory,
                        BaseSettings<ColorSettings>.Instance.Profile2DClearanceColor, System.Drawing.Color.Red,
                        BaseSettings<ColorSettings>.Instance.Profile2DPolyLineColor,
                        BaseSettings<ColorSettings>.Instance.Profile2DDimensioningColor);

                exportHelper = dxfExportHelper;

                break;
            case ExportType.WinLue:
                exportHelper = new WinLueExportHelper();

                break;
            case ExportType.DanishElronor:
                exportHelper = new ElroNorExportHelper(folderPath);

                break;
            case ExportType.DanishClearRoute:
                exportHelper =
                    new ClearRouteExportHelper(folderPath, GedoScan2Project.Current.ObjectDirectory);

                break;
            // Types without a helper end the command without any message.
            default: return;
        }

        // Starts as DYNAMIC and is read back from the ClearRoute helper after each export. A
        // choice made for one file therefore carries over to the next.
        var replaceFileMode = ConfirmFileReplace.ReplaceFileMode.DYNAMIC;

        try
        {
            var exportHelperPositionNo = 1;
            foreach (var exportEntry in exportEntries)
            {
                // Entries whose full section is null are skipped and do not advance
                // exportHelperPositionNo.
                var scanSection = await exportEntry.GetFullSectionAsync();

                if (scanSection is not null)
                {
                    if (_exportType == ExportType.DanishClearRoute) exportHelper.ReplaceFileMode = replaceFileMode;

                    // Other formats name each file after the entry header. WinLue keeps the chosen
                    // file name for every entry and loads the registered points of the section's
                    // 3D analysis into the helper.
                    if (_exportType != ExportType.WinLue)
                        fileName = exportEntry.Header;
                    else
                    {
                        var registeredPoints = RegisteredPointsListJsonIo.ReadRegisteredPoints(Path.Combine(
                            GedoScan2Project.Current.ObjectDirectory,
                            scanSection.Analysis3DName, "registeredpoints.rp"));

                        (exportHelper as WinLueExportHelper).RegisteredPoints = registeredPoints;
                    }

                    // In batch mode the last argument is true when the position equals the entry
                    // count, for example on the third of 3 entries; the count is taken again on
                    // every call.
                    var exportResult = _isBatchExport
                        ? exportHelper.BatchExport(filenamePrefix, fileName, scanSection,
                            exportEntry.ExportEntryID,
                            exportEntry.SettingsID,
                            exportHelperPositionNo == exportEntries.Count())
                        : exportHelper.ExportSingleFile(fileName, scanSection, exportEntry.ExportEntryID,
                            exportEntry.SettingsID);

                    if (_exportType == ExportType.DanishClearRoute) replaceFileMode = exportHelper.ReplaceFileMode;

                    // Only exports the helper reports as successful count toward filesSaved.
                    if (exportResult) ++filesSaved;

                    ++exportHelperPositionNo;
                }
            }
        }
        catch (ArgumentException ex)
        {
            // An ArgumentException shows the localized export error with its message appended.
            // Both catch blocks return, so files already written get no summary message.
            var message = Localizer.Get("Profile2D/ExportCommand/Error/Message") + "\n" + ex.Message;
            var header = Localizer.Get("Profile2D/ExportCommand/Error/Header");

            MessageBox.Show(message, header, MessageBoxButton.OK, MessageBoxImage.Information);

            return;
        }
        catch (Exception e)
        {
            MessageBox.Show(e.Message, Localizer.Get("Common/Error"), MessageBoxButton.OK, MessageBoxImage.Error);

            return;
        }

        // Success is reported as soon as one file was saved, even if others returned false.
        ShowMessage(filesSaved > 0, folderPath);
    }

    /// <summary>
    /// Entries marked IsSelected across all export groups; empty when there is no project explorer
    /// instance.
    /// </summary>
    private static ExportEntryViewModel[] GetSelectedExportNodes()
    {
        var pe = ProjectExplorerTool.Instance;

        if (pe is null) return Array.Empty<ExportEntryViewModel>();

        return pe.Exports2DNode.ExportGroups
            .SelectMany(exp => exp.ExportEntries)
            .Where(w => w.IsSelected)
            .ToArray();
    }

    /// <summary>
    /// All entries of groups whose ID matches; empty when none match or there is no project
    /// explorer instance.
    /// </summary>
    private static ExportEntryViewModel[] GetExportEntriesByGroup(long exportGroupID)
    {
        var pe = ProjectExplorerTool.Instance;

        if (pe is null) return Array.Empty<ExportEntryViewModel>();

        return pe.Exports2DNode.ExportGroups
            .Where(w => w.ExportGroupID.Equals(exportGroupID))
            .SelectMany(exp => exp.ExportEntries)
            .ToArray();
    }

    /// <summary>
    /// Starts from the error text and switches to the success text, formatted with the folder path,
    /// when at least one file was saved.
    /// </summary>
    private void ShowMessage(bool filesSaved, string? folderPath)
    {
        var message = Localizer.Get("Profile2D/ExportCommand/Error/Message");
        var header = Localizer.Get("Profile2D/ExportCommand/Error/Header");

        if (filesSaved)
        {
            message = Localizer.Get("Profile2D/ExportCommand/Success/Message", folderPath!);
            header = Localizer.Get("Profile2D/ExportCommand/Success/Header");
        }

        MessageBox.Show(message, header, MessageBoxButton.OK, MessageBoxImage.Information);
    }
}
