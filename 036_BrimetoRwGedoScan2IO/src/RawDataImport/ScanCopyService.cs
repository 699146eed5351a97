/*
 * Copies the files of raw scans into a target folder, keeping each file's path relative to its
 * scan's root. It first maps every source file to its target, sums the source sizes, and then
 * copies file by file. After each file it reports whole-percent progress by bytes copied. If
 * cancellation is seen, it deletes the files this call newly created and then offers their folders
 * to DeleteDirectoryIfEmpty.
 */
using Brimeto.Rw.GedoScan2.IO.Utils;
using Brimeto.Rw.Plugins.ScannerPlugins;

namespace Brimeto.Rw.GedoScan2.IO.RawDataImport;

public static class ScanCopyService
{
    public static void BulkCopy(IList<IRawScan> scans, string targetDirectory, IProgress<int> progressCallback, CancellationToken ct)
    {
        // An already-cancelled token returns before the target folder is created.
        if (scans == null || scans.Count == 0) throw new ArgumentException("No scans to copy?");
        if (ct.IsCancellationRequested) return;

        var rootDir = new DirectoryInfo(targetDirectory);
        Directory.CreateDirectory(rootDir.FullName);
        // Uses the full path so that every target built below is absolute.
        targetDirectory = rootDir.FullName;

        // determine files to copy
        Dictionary<string, string> filesMap = new Dictionary<string, string>();
        foreach (IRawScan rawScan in scans)
        {
            foreach (var fileName in rawScan.RelativeFilePaths)
            {
                string sourceFile = Path.Combine(rawScan.RootPath, fileName);
                string targetFile = Path.Combine(targetDirectory, fileName);
                // Keyed by source path, so a source listed by several scans is copied once, to the
                // last target mapped for it.
                filesMap[sourceFile] = targetFile;
            }
        }

        // Every source's length is read before any copy, so a missing source throws here and
        // nothing is copied.
        var totalBytes = filesMap.Keys.Select(s => new FileInfo(s).Length).Sum();
        var bytesCopied = 0L;
        int progress = 0;
        List<FileInfo> importedFiles = new List<FileInfo>();
        foreach (var pair in filesMap)
        {
            // Cancellation is checked only between files; a file being copied always finishes.
            if (ct.IsCancellationRequested) break;

            FileInfo source = new FileInfo(pair.Key);
            FileInfo target = new FileInfo(pair.Value);
            // Only newly created files are recorded for cleanup; an existing target is overwritten
            // and keeps its new content even after a cancel.
            if (target.Exists == false)
            {
                Directory.CreateDirectory(target.DirectoryName);
                File.Copy(source.FullName, target.FullName);
                importedFiles.Add(target);
            }
            else
            {
                File.Copy(source.FullName, target.FullName, true);
            }

            bytesCopied += source.Length;
            progress = UpdateProgress(progressCallback, totalBytes, bytesCopied, progress);
        }

        // Cancellation arriving after the last file still triggers the cleanup of all newly
        // created files.
        if (!ct.IsCancellationRequested) return;

        // cancel was requested, delete imported files...
        foreach (var file in importedFiles)
        {
            file.Delete();
        }

        // Folders are handled only after all files are deleted, so a folder whose files were all
        // new can be empty by then.
        foreach (var dir in importedFiles.Select(file => file.Directory))
        {
            dir.DeleteDirectoryIfEmpty();
        }
    }

    /// <summary>
    /// Reports only when the whole percentage rises, and progressCallback must not be null. With
    /// 400 total bytes and 150 copied, the result is (int)(100 × 150 / 400) = 37, which is reported
    /// only if it is above the last value.
    /// </summary>
    private static int UpdateProgress(IProgress<int> progressCallback, long totalBytes, long bytesCopied, int progress)
    {
        var prog = (int)(100 * (double)bytesCopied / totalBytes);
        if (prog > progress)
        {
            progressCallback.Report(prog);
            return prog;
        }
        return progress;
    }
}
