/*
 * Asks for a zip path, defaulting to a versioned file name on the desktop. It then packs every log
 * file returned by Appdata.EnumerateLogFiles into that zip and opens the containing folder in the
 * shell. Each file becomes a top-level entry named by its file name and keeps its last write time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
namespace Brimeto.Rw.GedoScan2.App.Commands
{
    public sealed class GatherLogFilesCommand : AsyncCommandBase
    {
        public override bool CanExecute(object parameter)
        {
            return true;
        }

        protected override async Task ExecuteAsync(object parameter, CancellationToken ct)
        {
            var version = Utilities.GetPublishedVersion();
            string defaultFileName = $"GEDO Scan Office {version} logs.zip";
            string directory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            if (!Dialogs.SaveFile("ZIP file|*.zip", defaultFileName, directory, out string resultFileName))
            {
                return;
            }

            // ToArray takes the list up front, so the set of files is fixed before the archive is
            // written.
            var files = Appdata.EnumerateLogFiles(true, true).ToArray();
            await using var zippedStream = File.Create(resultFileName);
            using var archive = new ZipArchive(zippedStream, ZipArchiveMode.Create);
            foreach (var fileInfo in files)
            {
                var entry = archive.CreateEntry(fileInfo.Name, CompressionLevel.Optimal);
                entry.LastWriteTime = fileInfo.LastWriteTime;
                // FileShare.ReadWrite lets the command read logs that the running application
                // still has open for writing, without a sharing error.
                await using var fileStream = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                await using var enteryFileStream = entry.Open();
                await fileStream.CopyToAsync(enteryFileStream, ct);
            }

            string directoryName = Path.GetDirectoryName(resultFileName);
            if (directoryName != null)
            {
                // Opening the folder is only a convenience; any failure is swallowed, so the
                // finished zip still counts as success.
                try
                {
                    var processStartInfo = new ProcessStartInfo(directoryName)
                    {
                        UseShellExecute = true,
                        Verb = "open"
                    };
                    Process.Start(processStartInfo);
                }
                catch
                {
                    // ignored
                }
            }
        }
    }
}
