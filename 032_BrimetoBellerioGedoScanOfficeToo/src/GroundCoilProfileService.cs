/*
 * Locates, loads and maintains the DXF coil outlines used for fitting, kept in a GroundCoilFigures
 * folder under both the per-user and the shared application data directory. Both folders are
 * resolved once, created on first use and cached in static fields, so every method works on the
 * same pair of paths. Outlines are read through GroundCoilGeometryReader with a millimetre scale,
 * and a file picked by the user can be copied into the user folder so later enumerations find it.
 * Listings always visit the user folder before the shared one, and a one-off routine rewrites the
 * units of every stored DXF.
 */
using log4net;
using Brimeto.Bellerio.GedoScanOfficeTool.Core;
using Brimeto.Bellerio.GedoScanOfficeTool.IODxf;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.IO.Dxf.Legacy;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Utils;

namespace Brimeto.Bellerio.GedoScanOfficeTool
{
    public static class GroundCoilProfileService
    {
        private const string            DirNameGroundCoilFig        = "GroundCoilFigures";

        private static string?          _userGroundCoilFigDirectory = null;
        private static string?          _commonGroundCoilFigDirectory = null;

        private static ILog Logger => LogManager.GetLogger(nameof(GroundCoilProfileService));


        /// <summary>
        /// Resolved on first access only; later reads return the cached path without checking the
        /// folder again.
        /// </summary>
        private static string UserGroundCoilFigDirectory => _userGroundCoilFigDirectory ??= SafeGetDirName(Appdata.UserDirectory, DirNameGroundCoilFig);
        private static string CommonGroundCoilFigDirectory => _commonGroundCoilFigDirectory ??= SafeGetDirName(Appdata.CommonDirectory, DirNameGroundCoilFig);

        /// <summary>
        /// Builds the combined path and creates that folder when absent, so callers can enumerate
        /// it without an existence check.
        /// </summary>
        private static string SafeGetDirName(string baseName, string name)
        {
            var dir = Path.Combine(baseName, name);
            if(!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            return dir;
        }

        public static GroundCoilGeometry? OpenGroundCoilFigureFromDialog(bool autoSave)
        {
            var res = Dialogs.OpenFile("DXF File|*.dxf", out var filename);
            // A cancelled dialog yields null rather than an exception.
            if (!res)
                return null;

            var newFilename = Path.GetFileName(filename);
            if (string.IsNullOrWhiteSpace(newFilename))
                throw new InvalidOperationException($"invalid filename '{filename}'");

            const double unit = 0.001; // mm

            // The file is parsed before any copy is made, so a drawing that fails to read throws
            // here and is never placed in the user folder.
            var      figure = GroundCoilGeometryReader.Read(filename, unit);
            if (autoSave)
            {
                var newPath = Path.Combine(UserGroundCoilFigDirectory, newFilename);
                // A file with the same name already in the user folder is overwritten.
                FileCopy.CopyOrReplace(filename, newPath);
            }

            return figure;
        }

        /// <summary>
        /// Lazy sequence: each file is parsed only as the caller iterates, user folder first.
        /// Unreadable files are skipped, and a name present in both folders yields two outlines.
        /// </summary>
        public static IEnumerable<GroundCoilGeometry> EnumerateGroundCoilFigures()
        {
            DirectoryInfo userDirectory = new DirectoryInfo(UserGroundCoilFigDirectory);
            foreach (var file in userDirectory.EnumerateFiles("*.dxf"))
            {
                var ground = TryLoadGroundCoilGeometry(file);
                if (ground != null)
                    yield return ground;
            }

            userDirectory = new DirectoryInfo(CommonGroundCoilFigDirectory);
            foreach (var file in userDirectory.EnumerateFiles("*.dxf"))
            {
                var ground = TryLoadGroundCoilGeometry(file);
                if (ground != null)
                    yield return ground;
            }
        }

        public static IEnumerable<string> EnumerateGroundCoilControlNormFiles()
        {
            DirectoryInfo userDirectory = new DirectoryInfo(UserGroundCoilFigDirectory);

            Logger.InfoFormat("Looking for {0} files in '{1}'", "*Tre", userDirectory.FullName);
            // Only full paths of files whose names end in Tre are returned; the files are not
            // opened here.
            foreach (var file in userDirectory.EnumerateFiles("*Tre").Select(f => f.FullName))
                yield return file;

            userDirectory = new DirectoryInfo(CommonGroundCoilFigDirectory);
            Logger.InfoFormat("Looking for {0} files in '{1}'", "*Tre", userDirectory.FullName);
            foreach (var file in userDirectory.EnumerateFiles("*Tre").Select(f => f.FullName))
                yield return file;
        }

        /// <summary>
        /// Any exception from the reader is logged and turned into null, so one broken file does
        /// not stop an enumeration.
        /// </summary>
        private static GroundCoilGeometry? TryLoadGroundCoilGeometry(FileInfo file)
        {
            try
            {
                const double unit = 0.001; // mm
                return GroundCoilGeometryReader.Read(file.FullName, unit);
            }
            catch (Exception e)
            {
                Logger.Error($"Loading Rail Figure '{file.FullName}' failed", e);
                return null;
            }
        }

        public static void RunOnceDxfUnitsToMeters()
        {
            Logger.Warn("RunOnce DXF units update...");

            var dxfFiles = new List<string>();
            dxfFiles.AddRange(Directory.EnumerateFiles(CommonGroundCoilFigDirectory, "*.dxf"));
            dxfFiles.AddRange(Directory.EnumerateFiles(UserGroundCoilFigDirectory, "*.dxf"));

            // Conversion runs file by file, shared folder first; a failure is logged and the loop
            // continues with the next file.
            foreach (var dxf in dxfFiles)
            {
                if (BadUnitsCorrection.ConvertAnyUnitToMeters(dxf))
                {
                    Logger.InfoFormat(" + {0}", dxf);
                }
                else
                {
                    Logger.ErrorFormat(" FAIL {0}", dxf);
                }
            }
        }
    }
}
