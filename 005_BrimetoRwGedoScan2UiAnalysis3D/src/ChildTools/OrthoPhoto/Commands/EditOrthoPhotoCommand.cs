/*
 * Lets the user align the orthophoto interactively before the final one is built. ExecuteAsync
 * projects an unshifted orthophoto into a fixed temporary file in the project's images directory
 * and extracts a thin scan section. It then shows OrthoPhotoEditorDialog with both. An accepted
 * dialog has already written the new offsets into the settings, so the tool's
 * CreateOrthoPhotoCommand is run to build the final image with them. The temporary file is deleted
 * in every case.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.OrthoPhoto;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OrthoPhoto.Editor;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OrthoPhoto.Settings;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OrthoPhoto.Commands;

internal class EditOrthoPhotoCommand : AsyncCommandBase
{
    private readonly OrthoPhotoTool _tool;

    public EditOrthoPhotoCommand(OrthoPhotoTool tool)
    {
        this._tool = tool ?? throw new ArgumentNullException(nameof(tool));

        // Ties the requery of CanExecute to changes of this command's IsBusy.
        ListenOn<EditOrthoPhotoCommand, bool>(this, vm => vm.IsBusy);
    }

    public OrthoPhotoSettingsViewModel Settings => _tool.Settings;

    public override bool CanExecute(object parameter)
    {
        return !IsBusy;
    }

    protected override async Task ExecuteAsync(object parameter, CancellationToken ct)
    {
        var data = _tool.CurrentImage.ImageData;
        var ti = _tool.CurrentTrackInfo;
        if (data is null || ti is null || !File.Exists(data.ImageFile))
            return;

        var tmpFile = GetTempFileName(); // file in the project's images directory
        try
        {
            _tool.IsBusy = true;

            // The preview uses the dimensions without offset, so the dialog's translation
            // represents the whole offset relative to this image.
            await CreatePlainOrthoPhotoAsync(ti, data, tmpFile);

            var scanSectionPoints = await CreatePointCloudSectionAsync();

            OrthoPhotoEditorDialog dialog = new(Settings, ti, scanSectionPoints, tmpFile);
            if (!dialog.ShowDialog().GetValueOrDefault())
                return;

            _tool.CreateOrthoPhotoCommand.Execute(null);
        }
        finally
        {
            // A started create run is still projecting here and clears the flag when it ends.
            _tool.IsBusy = _tool.CreateOrthoPhotoCommand.IsBusy;

            Logger.Info("Deleting tmp file after editor is closed");
            try
            {
                // The dialog loaded the image fully into memory and no longer holds the file; a
                // failed delete is only logged.
                tmpFile.Delete();
            }
            catch (Exception e)
            {
                Logger.Warn($"failed to delete tmp file", e);
            }
        }
    }

    private async ValueTask CreatePlainOrthoPhotoAsync(Brimeto.Rw.Core.Track.ITrackInfo ti, ImageMetadata data, FileInfo tmpFile)
    {
        Stopwatch stopwatch = Stopwatch.StartNew();

        var target = new OrthoPhotoTargetPlane(ti.TrackCenter, ti.DirectionForward, ti.DirectionUpwards);
        var dimensions = _tool.Settings.OrthoPhotoDimensions;

        await Task.Run(() =>
        {
            EyeWayTool.Project(data, target, dimensions, tmpFile.FullName);
        });

        stopwatch.Stop();
        Logger.InfoFormat("Orthophoto created in {0:F3}s as '{1}'", stopwatch.Elapsed.TotalSeconds, tmpFile.FullName);
    }

    private async ValueTask<ScanSectionPoint[]> CreatePointCloudSectionAsync()
    {
        // Half the slab thickness is the configured section depth capped at 0.2, so the slab is at
        // most 0.4 thick. Any extraction failure is logged and yields an empty array, and the
        // editor then opens without section points.
        const double halfProfileThicknessMax = 0.2;

        double halfProfileThickness = Math.Min(halfProfileThicknessMax, AppSettings.Default.SectionViewHalfDepth);
        try
        {
            Stopwatch stopwatch = Stopwatch.StartNew();

            ScanSectionPoint[] points = await Task.Run(() => _tool.ExtractScanSection(halfProfileThickness));

            stopwatch.Stop();
            Logger.InfoFormat("ScanSection created in {0:F3}s with {1} points", stopwatch.Elapsed.TotalSeconds, points.Length);

            return points;
        }
        catch (Exception e)
        {
            Logger.Error("failed to create scan section", e);
            return [];
        }
    }

    private static FileInfo GetTempFileName()
    {
        var project = GedoScan2Project.Current;
        if (project is null)
            return null;

        var dir = project.ImagesDirectory;
        // The name is fixed, so every edit overwrites the same file.
        return new(Path.Combine(dir, $"__tempFileEditor.jpg"));
    }
}
