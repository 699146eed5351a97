/*
 * Copies the current ortho photo's export image into the settings' base directory under the chosen
 * name and writes its metadata beside it as an INI-style .meta file. When clearance or
 * coordinate-system drawing is enabled, it also copies an extra overlay image. The constructor's
 * listeners make the command re-evaluate CanExecute whenever the license state, the tool's ortho
 * photo or the settings' validation errors change. After a save, the tool's ortho photo is
 * cleared, which disables the command until a new photo is set.
 */
using System;
using System.IO;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.IO.IniFiles;
using Brimeto.Rw.OrthoPhoto;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Windows.ConfirmFileReplace;
using Window = System.Windows.Window;
using System.Windows;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OrthoPhoto.Settings;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OrthoPhoto.Commands;

/// <summary>
/// Saves ortho photos
/// </summary>
public class SaveOrthoPhotoCommand : CommandBase
{
    private readonly OrthoPhotoTool _tool;

    public SaveOrthoPhotoCommand(OrthoPhotoTool tool)
    {
        _tool = tool ?? throw new ArgumentNullException(nameof(tool));

        // These subscriptions are what refresh the enabled state; without them the command could
        // stay enabled after the photo goes null or the settings become invalid.
        ListenToAppArmorChanges();
        ListenOn<OrthoPhotoTool, OrthoPhotoViewModel>(tool, vm => vm.OrthoPhoto);
        ListenOnValidationErrors(tool.Settings);
    }

    public OrthoPhotoViewModel OrthoPhoto => _tool.OrthoPhoto;
    public OrthoPhotoSettingsViewModel Settings => _tool.Settings;

    public override bool CanExecute(object parameter)
    {
        // All three conditions must hold: the license check, a present photo and settings free of
        // validation errors.
        return AppArmor.Check(213u)
            && OrthoPhoto != null
            && Settings.HasNoErrors;
    }

    protected override void DoExecute(object parameter)
    {
        var srcFile = new FileInfo(OrthoPhoto.GetExportImageFile());
        var destFile = GetDestFile(srcFile);

        if (destFile.Exists)
        {
            var confirmDialog = new ConfirmFileReplaceDialog(Application.Current.MainWindow, destFile.FullName, false);

            // A cancelled dialog, or any mode other than Replace, ends the save before anything is
            // written.
            if (confirmDialog.ShowDialog() != true || confirmDialog.ReplaceFileMode != ReplaceFileMode.Replace)
                return;
        }

        // Overwriting is allowed here because the target either did not exist or the user
        // confirmed replacing it.
        File.Copy(srcFile.FullName, destFile.FullName, true);
        WriteMetadata(OrthoPhoto, destFile);

        if (_tool.Settings.DrawClearance || _tool.Settings.DrawCoordinateSystem)
        {
            // For example, "Km12.png" becomes "Km12_extra.png". Only the last, case-insensitive
            // match of the extension is replaced, so the same text earlier in the path stays
            // untouched.
            var destFileWithoutExt = destFile.FullName.ReplaceLastOccurrence(destFile.Extension,
                "_extra" + destFile.Extension, StringComparison.OrdinalIgnoreCase);
            File.Copy(OrthoPhoto.GetExportExtraFile(), destFileWithoutExt, true);
        }

        // ugly hack so no file operations are performed when setting supposedly unchanged ortho photo
        _tool.OrthoPhoto = null;
    }

    private static void WriteMetadata(OrthoPhotoViewModel orthoPhoto, FileInfo destFile)
    {
        // The metadata goes next to the image with its extension swapped, so "out\Km12.png" gets
        // "out\Km12.meta". If there is no directory name, the current directory is used.
        using var metaWriter = new IniStreamWriter(Path.Combine(destFile.DirectoryName ?? ".", Path.GetFileNameWithoutExtension(destFile.Name) + ".meta"));
        foreach (var section in orthoPhoto.Metadata())
            metaWriter.WriteSection(section);
    }

    private FileInfo GetDestFile(FileInfo srcFile)
    {
        string destDirectory = Settings.BaseDirectory;
        string destName = Settings.Name;
        string extension = srcFile.Extension;

        // The source extension is appended only when the name lacks it, so with ".png" both "Km12"
        // and "Km12.png" yield "Km12.png".
        return new FileInfo(
            destName.EndsWith(extension)
                ? Path.Combine(destDirectory, destName)
                : Path.Combine(destDirectory, destName + extension));
    }
}
