/*
 * Describes one recorded scan as a primary file plus the full set of files it consists of, all
 * under a root directory. The constructor checks that the directory and every file exist and that
 * the primary file is in the set. It then stores the paths relative to the root, together with
 * their summed size. Nothing changes after construction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Brimeto.Rw.Plugins.ScannerPlugins;

namespace Brimeto.Rw.Plugins.Models
{
    public class RawScan : IRawScan
    {
        /// <summary>
        /// Wraps one file as a whole scan: its own folder is the root, it is the only file, and the
        /// device id and file index are both zero.
        /// </summary>
        public static IRawScan FromSingleFile(string filename)
        {
            var info = new FileInfo(filename);
            return new RawScan(info.DirectoryName, info.FullName, 0, new[] {info.FullName});
        }

        public RawScan(string scanDirectory, string fileName, int scanFileIndex, IEnumerable<string> allScanFiles)
            : this(scanDirectory, fileName, 0, scanFileIndex, allScanFiles)
        {
        }

        public RawScan(string scanDirectory, string fileName, int deviceId, int scanFileIndex, IEnumerable<string> allScanFiles)
        {
            var di = new DirectoryInfo(scanDirectory);
            if (scanDirectory == null || !di.Exists)
            {
                throw new DirectoryNotFoundException(di.FullName);
            }

            if (allScanFiles == null)
            {
                throw new ArgumentNullException(nameof(allScanFiles));
            }

            // Normalized to a full path with a trailing separator, so RootPath can be concatenated
            // directly with the relative paths.
            scanDirectory = di.FullName;

            // ensure last char will be a directory separator
            if (scanDirectory[scanDirectory.Length - 1] != Path.DirectorySeparatorChar)
            {
                scanDirectory += Path.DirectorySeparatorChar;
            }

            RootPath = scanDirectory;
            DeviceId = deviceId;

            var pfi = new FileInfo(fileName);
            if (!pfi.Exists)
            {
                throw new FileNotFoundException(pfi.FullName);
            }

            FileName = pfi.FullName;


            long totalBytes = 0L;
            var relativeFilePaths = new List<string>();
            bool found = false;

            foreach (var filePath in allScanFiles)
            {
                var fi = new FileInfo(filePath);
                if (!fi.Exists)
                {
                    throw new FileNotFoundException(fi.FullName);
                }

                // Full names are compared ordinally and case-sensitively, so a differently cased
                // spelling of the primary file does not count as found.
                found |= fi.FullName.Equals(pfi.FullName);

                // A file outside the root is not rejected; its relative path then begins with ".."
                // segments.
                string relFilePath = MakeRelativePath(fi, di);
                // Only the first listing of a file is kept and counted, so a file listed twice
                // counts once in SizeInBytes.
                if (!relativeFilePaths.Contains(relFilePath))
                {
                    relativeFilePaths.Add(relFilePath);
                    totalBytes += fi.Length;
                }
            }

            if (!found)
            {
                throw new ArgumentException(
                    $"Primary scan file '{fileName}' not found in given root path '{scanDirectory}'");
            }

            // The list keeps the first-seen order, so the order of allScanFiles is preserved with
            // repeats dropped.
            RelativeFilePaths = relativeFilePaths.ToArray();
            SizeInBytes = totalBytes;
            ScanFileIndex = scanFileIndex;
        }

        public string Name => Path.GetFileNameWithoutExtension(FileName);

        public int DeviceId { get; }

        public int ScanFileIndex { get; }

        public string RootPath { get; }

        public string FileName { get; }

        public string[] RelativeFilePaths { get; }

        public long SizeInBytes { get; }

        public override string ToString()
        {
            return $"Scan '{Name}'[{DeviceId}] ({SizeInBytesString(SizeInBytes)}, {RelativeFilePaths.Length} files)";
        }

        private static string SizeInBytesString(long bytes)
        {
            string[] suf = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };
            if (bytes == 0)
                return 0 + suf[0];
            long absBytes = (long)Math.Abs(bytes);
            // Picks the 1024-power bucket: 1536 bytes gives a base-1024 log of about 1.06, so
            // place 1, then 1.5 and "1.5KB"; zero is handled first because its logarithm is
            // undefined.
            int place = Convert.ToInt32(Math.Floor(Math.Log(absBytes, 1024)));
            double nodeCount = Math.Round(absBytes / Math.Pow(1024, place), 1);
            return (Math.Sign(bytes) * nodeCount).ToString(CultureInfo.InvariantCulture) + suf[place];
        }

        private static string MakeRelativePath(FileInfo file, DirectoryInfo path)
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            string filePath = file.FullName;
            string pathPath = path.FullName;

            // ensure last char will be a directory separator
            if (pathPath[pathPath.Length - 1] != Path.DirectorySeparatorChar)
            {
                // Without the trailing separator, Uri treats the last folder as a file name: root
                // C:\scans and file C:\scans\a.dat would give "scans/a.dat" instead of "a.dat".
                pathPath += Path.DirectorySeparatorChar;
            }

            var fileUri = new Uri(filePath);
            var pathUri = new Uri(pathPath);

            // MakeRelativeUri returns an escaped, slash-separated string, so spaces arrive as %20
            // and are decoded here.
            string relPath = Uri.UnescapeDataString(pathUri.MakeRelativeUri(fileUri).ToString());
            if (fileUri.Scheme == Uri.UriSchemeFile)
            {
                // For local paths the slashes become the platform separator, so "sub/a.dat" turns
                // into "sub\a.dat" on Windows.
                relPath = relPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            }

            return relPath;
        }
    }
}
