/*
 * Copies survey images into a target folder as .jpg files and reports progress for each image.
 * When stitching is requested, panoramas go through the external Insta360 stitcher instead of a
 * plain copy. Each array entry is replaced with a clone that points at its copy, so the caller's
 * array ends up describing the copied files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Brimeto.Rw.OrthoPhoto;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Windows.Progress;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Images;

internal sealed class CopyImagesTask : IProgressTask
{
    #region Constructors

    /// <summary>
    /// Null arguments and an empty metadata array are rejected up front, and the empty case puts
    /// the length 0 into the exception message.
    /// </summary>
    public CopyImagesTask(ImageMetadata[] metadata, string targetDir, bool stitchImages)
    {
        _metadata = metadata ?? throw new ArgumentNullException(nameof(metadata));
        _targetDir = targetDir ?? throw new ArgumentNullException(nameof(targetDir));
        _stitchImages = stitchImages;

        if (_metadata.Length == 0)
        {
            throw new ArgumentException(_metadata.Length.ToString(), nameof(metadata));
        }
    }

    #endregion

    #region Properties

    /// <summary>
    /// The stitcher is expected in an Insta360 Stitcher folder under the application's base
    /// directory.
    /// </summary>
    internal static string Insta360StitcherPath =>
        Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Insta360 Stitcher", "Insta360Stitcher.exe");

    #endregion

    #region Public functionality

    public void Run(IProgress<ProgressInfo> progressCallback, CancellationToken ct)
    {
        int numOfImages = _metadata.Length;

        progressCallback.Report(new ProgressInfo(0));

        string stitcherPath = Insta360StitcherPath;

        // A missing stitcher fails the whole run before any file is copied, even if no image is a
        // panorama.
        if (_stitchImages && !File.Exists(stitcherPath))
        {
            throw new InvalidOperationException(stitcherPath);
        }

        for (int i = 0; i < _metadata.Length; ++i)
        {
            // Cancelling returns silently: entries already processed keep their new paths and the
            // rest keep their original ones.
            if (ct.IsCancellationRequested)
            {
                return;
            }

            ImageMetadata data = _metadata[i];
            string fileName = Path.GetFileName(data.ImageFile);
            string targetFile = Path.Combine(_targetDir, fileName);
            // Every target gets a .jpg extension, so pano.insp becomes targetDir/pano.jpg, and a
            // plain copy overwrites an existing target.
            targetFile = Path.ChangeExtension(targetFile, ".jpg");

            var resolution = data.ImageDimensions;

            if (_stitchImages && data.IsPanorama)
            {
                var startInfo = new ProcessStartInfo();
                startInfo.CreateNoWindow = true;
                startInfo.FileName = stitcherPath; // Insta360Stitcher.exe
                startInfo.RedirectStandardError = true;
                // ArgumentList quotes each argument, so paths with spaces reach the stitcher
                // intact. The output size is the source dimensions, for example 6080x3040.
                startInfo.ArgumentList.Add("-inputs");
                startInfo.ArgumentList.Add(data.ImageFile);
                startInfo.ArgumentList.Add("-output");
                startInfo.ArgumentList.Add(targetFile);
                startInfo.ArgumentList.Add("-output_size");
                startInfo.ArgumentList.Add($"{resolution.Width}x{resolution.Height}");
                using Process? process = Process.Start(startInfo);
                if (process != null)
                {
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    // Any text on standard error counts as a failure and aborts the run with the
                    // image path.
                    if (!string.IsNullOrEmpty(error))
                    {
                        throw new InvalidDataException($"{data.ImageFile} {error}");
                    }
                }
            }
            else
                // don't stitch
                File.Copy(data.ImageFile, targetFile, true);

            // Progress runs from 0 to 100 across the images using integer division. Five images
            // report 0, 25, 50, 75 and 100, and a single image reports 100.
            progressCallback.Report(new ProgressInfo(fileName, numOfImages > 1 ? 100 * i / (numOfImages - 1) : 100));

            // change path from original file to copied file
            _metadata[i] = data.CloneWithNewPath(targetFile);
        }
    }

    #endregion

    #region Private members

    private readonly bool _stitchImages;
    private readonly string _targetDir;

    /// <summary>
    /// Holds the caller's own array, which Run overwrites in place.
    /// </summary>
    private readonly ImageMetadata[] _metadata;
    #endregion
}
