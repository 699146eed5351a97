/*
 * Keeps clearance profiles, export templates, rail figures, platform figures and wagon
 * compositions as files in a per-user folder and a shared folder. Each folder sits under the user
 * or common application directory, and its path is worked out and the folder created the first
 * time it is used. The Open...FromDialog methods let the user pick a file, parse it, and
 * optionally copy it into the user folder so the matching Enumerate method finds it later. The
 * Enumerate methods are lazy iterators that walk the user folder before the shared one, log and
 * skip files that fail to load, and yield the rest. Wagon compositions are saved to and deleted
 * from the user clearance folder only, and a one-off routine passes every DXF file in the six
 * profile and figure folders to a unit conversion.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.NorraviaWagon3D;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Wagon3D;
using Brimeto.Rw.Core.PatternMatching.Objects;
using Brimeto.Rw.GedoScan2.IO.ClearanceProfiles.NorraviaWagon;
using Brimeto.Rw.GedoScan2.IO.ClearanceProfiles.Wagon3D;
using Brimeto.Rw.IO;
using Brimeto.Rw.IO.ClearanceProfiles.Dynamic.Composition;
using Brimeto.Rw.IO.Dxf;
using Wagcmp = Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model.WagonComposition;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D
{
    public static class ProfileService
    {
        /// <summary>
        /// Looked up on every access rather than stored; log4net hands back the same logger
        /// instance for the same name.
        /// </summary>
        private static ILog Logger => LogManager.GetLogger("ProfileService");

        /// <summary>
        /// Subfolder names appended to both the user and the common application directory; changing
        /// one changes where files are looked up and saved.
        /// </summary>
        private const string DirNameClearance = "ClearanceProfiles";
        private const string DirNameExport = "ExportTemplates";
        private const string DirNameRailFig = "RailFigures";
        private const string DirNamePlatformFig = "PlatformFigures";
        /// <summary>
        /// Backing fields for the lazy folder paths below; each stays null until its property is
        /// first read, after which the cached path is returned and the folder is not checked again.
        /// </summary>
        private static string _userClearanceDirectory;
        private static string _commonClearanceDirectory;
        private static string _userExportDirectory;
        private static string _commonExportDirectory;
        private static string _userRailFigDirectory;
        private static string _userPlatformFigDirectory;
        private static string _commonRailFigDirectory;
        private static string _commonPlatformFigDirectory;
        /// <summary>
        /// Each property builds its path once and creates the folder at that moment, so simply
        /// reading a path creates the folder on disk.
        /// </summary>
        private static string UserClearanceDirectory => _userClearanceDirectory ?? (_userClearanceDirectory = SafeGetDirName(Appdata.UserDirectory, DirNameClearance));
        public static string CommonClearanceDirectory => _commonClearanceDirectory ?? (_commonClearanceDirectory = SafeGetDirName(Appdata.CommonDirectory, DirNameClearance));
        public static string UserExportDirectory => _userExportDirectory ?? (_userExportDirectory = SafeGetDirName(Appdata.UserDirectory, DirNameExport));
        public static string CommonExportDirectory => _commonExportDirectory ?? (_commonExportDirectory = SafeGetDirName(Appdata.CommonDirectory, DirNameExport));
        private static string UserRailFigDirectory => _userRailFigDirectory ?? (_userRailFigDirectory = SafeGetDirName(Appdata.UserDirectory, DirNameRailFig));
        private static string UserPlatformFigDirectory => _userPlatformFigDirectory ?? (_userPlatformFigDirectory = SafeGetDirName(Appdata.UserDirectory, DirNamePlatformFig));
        private static string CommonRailFigDirectory => _commonRailFigDirectory ?? (_commonRailFigDirectory = SafeGetDirName(Appdata.CommonDirectory, DirNameRailFig));
        private static string CommonPlatformFigDirectory => _commonPlatformFigDirectory ?? (_commonPlatformFigDirectory = SafeGetDirName(Appdata.CommonDirectory, DirNamePlatformFig));

        /// <summary>
        /// Joins base and subfolder and creates the folder when missing, so callers can enumerate
        /// it at once; Directory.CreateDirectory also creates any missing parent folders.
        /// </summary>
        private static string SafeGetDirName(string baseName, string name)
        {
            var directory = Path.Combine(baseName, name);
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            return directory;
        }

        /// <summary>
        /// Returns null when the dialog is cancelled. The file is parsed before anything is copied,
        /// so a read failure throws out of this method and leaves the user folder untouched.
        /// </summary>
        public static IClearanceProfile OpenClearanceProfileFromDialog(bool autoSave)
        {
            string filename;

            if (!Wpf.Core.Dialogs.OpenFile(ClearanceProfileReader.GetFilterString(), out filename))
                return null;

            // Only the bare file name is kept for the copy target, so picking D:\in\p1 with
            // autoSave set copies it to UserClearanceDirectory\p1.
            string fname = Path.GetFileName(filename);
            if (string.IsNullOrWhiteSpace(fname))
                throw new InvalidOperationException($"invalid filename '{filename}'");

            // read profile
            var profile = ClearanceProfileReader.Read(filename);

            // copy to default source folder if checked
            if (autoSave)
            {
                // Same file name in the user folder, so EnumerateProfiles lists this profile from
                // then on.
                var final = Path.Combine(UserClearanceDirectory, fname);
                Wpf.Core.Utils.FileCopy.CopyOrReplace(filename, final);
            }

            return profile;
        }

        /// <summary>
        /// Lazy: nothing is read, and the folders are not even created, until the caller starts
        /// iterating. User profiles come first, then shared ones, and a profile present in both
        /// folders is yielded twice.
        /// </summary>
        public static IEnumerable<IClearanceProfile> EnumerateProfiles()
        {
            var dir = new DirectoryInfo(UserClearanceDirectory);
            foreach (var file in dir.EnumerateFiles())
            {
                var profile = TryLoadClearance(file);
                if (profile != null)
                    yield return profile;
            }

            dir = new DirectoryInfo(CommonClearanceDirectory);
            foreach (var file in dir.EnumerateFiles())
            {
                var profile = TryLoadClearance(file);
                if (profile != null)
                    yield return profile;
            }
        }

        /// <summary>
        /// Asks ClearanceProfileReader for a reader matching the file. When none matches, the
        /// null-conditional call gives null and the file is skipped silently. A reader that throws
        /// is logged and the file is also skipped.
        /// </summary>
        private static IClearanceProfile TryLoadClearance(FileInfo file)
        {
            try
            {
                var reader = ClearanceProfileReader.GetReaderFor(file.FullName);
                return reader?.ReadFromFile(file.FullName);
            }
            catch (Exception ex)
            {
                Logger.Error($"Loading Clearance Profile '{file.FullName}' failed", ex);
                return null;
            }
        }

        /// <summary>
        /// Same flow as OpenClearanceProfileFromDialog but for DXF rail figures, parsed with the
        /// same 0.001 argument TryLoadGeometry uses, so a figure reads the same whether picked here
        /// or loaded from a folder.
        /// </summary>
        public static RailGeometry OpenRailFigureFromDialog(bool autoSave = true)
        {
            string filename;

            if (!Wpf.Core.Dialogs.OpenFile("DXF File|*.dxf", out filename))
                return null;

            string fname = Path.GetFileName(filename);
            if (string.IsNullOrWhiteSpace(fname))
                throw new InvalidOperationException($"invalid filename '{filename}'");

            var geometry = RailGeometryReader.Read(filename, 0.001);

            if (autoSave)
            {
                var final = Path.Combine(UserRailFigDirectory, fname);
                Wpf.Core.Utils.FileCopy.CopyOrReplace(filename, final);
            }

            return geometry;
        }

        /// <summary>
        /// Only *.dxf files are considered, unlike EnumerateProfiles, which hands every file to the
        /// reader lookup; user figures are yielded before shared ones.
        /// </summary>
        public static IEnumerable<RailGeometry> EnumerateRailFigures()
        {
            var dir = new DirectoryInfo(UserRailFigDirectory);
            foreach (var file in dir.EnumerateFiles("*.dxf"))
            {
                var geo = TryLoadGeometry(file);
                if (geo != null)
                    yield return geo;
            }

            dir = new DirectoryInfo(CommonRailFigDirectory);
            foreach (var file in dir.EnumerateFiles("*.dxf"))
            {
                var geo = TryLoadGeometry(file);
                if (geo != null)
                    yield return geo;
            }
        }

        /// <summary>
        /// Any exception from the reader is logged with the path and turned into null, so one bad
        /// file does not end the enumeration.
        /// </summary>
        private static RailGeometry TryLoadGeometry(FileInfo file)
        {
            try
            {
                return RailGeometryReader.Read(file.FullName, 0.001);
            }
            catch (Exception ex)
            {
                Logger.Error($"Loading Rail Figure '{file.FullName}' failed", ex);
                return null;
            }
        }

        /// <summary>
        /// Same flow as OpenRailFigureFromDialog, but parsed with PlatformGeometryReader and copied
        /// into the user platform folder.
        /// </summary>
        public static PlatformGeometry OpenPlatformFigureFromDialog(bool autoSave)
        {
            string filename;

            if (!Wpf.Core.Dialogs.OpenFile("DXF File|*.dxf", out filename))
                return null;

            string fname = Path.GetFileName(filename);
            if (string.IsNullOrWhiteSpace(fname))
                throw new InvalidOperationException($"invalid filename '{filename}'");

            var geometry = PlatformGeometryReader.Read(filename, 0.001);

            if (autoSave)
            {
                var final = Path.Combine(UserPlatformFigDirectory, fname);
                Wpf.Core.Utils.FileCopy.CopyOrReplace(filename, final);
            }

            return geometry;
        }

        /// <summary>
        /// Yields user platform figures, then shared ones, skipping any file
        /// TryLoadPlatformGeometry returned null for.
        /// </summary>
        public static IEnumerable<PlatformGeometry> EnumeratePlatformFigures()
        {
            var dir = new DirectoryInfo(UserPlatformFigDirectory);
            foreach (var file in dir.EnumerateFiles("*.dxf"))
            {
                var geo = TryLoadPlatformGeometry(file);
                if (geo != null)
                    yield return geo;
            }

            dir = new DirectoryInfo(CommonPlatformFigDirectory);
            foreach (var file in dir.EnumerateFiles("*.dxf"))
            {
                var geo = TryLoadPlatformGeometry(file);
                if (geo != null)
                    yield return geo;
            }
        }

        /// <summary>
        /// Returns full paths without opening the files; the pattern selects names ending in Tre in
        /// the platform folders, user folder first, and each folder's search is logged before its
        /// files are yielded.
        /// </summary>
        public static IEnumerable<string> EnumeratePlatformControlNormFiles()
        {
            const string searchPattern = "*Tre";
            var dir = new DirectoryInfo(UserPlatformFigDirectory);
            Logger.InfoFormat("Looking for {0} files in '{1}'", searchPattern, dir.FullName);
            foreach (var file in dir.EnumerateFiles(searchPattern).Select(f => f.FullName))
                yield return file;

            dir = new DirectoryInfo(CommonPlatformFigDirectory);
            Logger.InfoFormat("Looking for {0} files in '{1}'", searchPattern, dir.FullName);
            foreach (var file in dir.EnumerateFiles(searchPattern).Select(f => f.FullName))
                yield return file;
        }

        /// <summary>
        /// Same fallback as TryLoadGeometry: a read failure is logged and returns null.
        /// </summary>
        private static PlatformGeometry TryLoadPlatformGeometry(FileInfo file)
        {
            try
            {
                return PlatformGeometryReader.Read(file.FullName, 0.001);
            }
            catch (Exception ex)
            {
                Logger.Error($"Loading Rail Figure '{file.FullName}' failed", ex);
                return null;
            }
        }

        /// <summary>
        /// Reads compositions from the user clearance folder only. Native .wagcmp files come first,
        /// then legacy .wagon3D parameter files, each wrapped as a composition named after its
        /// parameters, so both formats reach the caller as the same type.
        /// </summary>
        public static IEnumerable<Wagcmp> EnumerateWagonCompositions()
        {
            string searchPattern;
            var dir = new DirectoryInfo(UserClearanceDirectory);

            // new wagon compositions
            searchPattern = "*.wagcmp";
            var serializer = new WagonCompositionSerializer();
            foreach (var file in dir.EnumerateFiles(searchPattern).Select(f => f.FullName))
            {
                // The result goes into a local because C# forbids yield return inside a try block
                // that has a catch clause, so the yield happens after the try.
                Wagcmp cmp;
                try { cmp = serializer.Read(file); }
                catch (Exception ex)
                {
                    Logger.Error($"Loading Wagon Composition '{file}' failed", ex);
                    cmp = null;
                }
                if (cmp != null)
                    yield return cmp;
            }
            
            // old 3D wagons
            searchPattern = "*.wagon3D";
            foreach (var file in dir.EnumerateFiles(searchPattern).Select(f => f.FullName))
            {
                Wagon3DParameters param;
                try
                {
                    param = Wagon3DParameterService.Load(file);
                }
                catch (Exception ex)
                {
                    Logger.Error($"Loading Waggon3D Parameters '{file}' Failed", ex);
                    param = null;
                }

                if (param != null)
                {
                    // A legacy file describes a single wagon, so the composition holds exactly one
                    // element.
                    var wagon = new Wagon(param);
                    yield return new Wagcmp(new[] { wagon }, param.Name);
                }
            }
        }

        /// <summary>
        /// Null or invalid compositions are ignored without error. The name becomes the file name:
        /// a composition named Test is written to UserClearanceDirectory\Test.wagcmp. An existing
        /// file of that name makes the call throw rather than overwrite, so saving the same
        /// composition twice fails the second time.
        /// </summary>
        public static void SaveWagonComposition(Wagcmp comp)
        {
            if (comp == null || comp.IsValid == false)
                return;

            if (string.IsNullOrWhiteSpace(comp.Name))
                throw new InvalidOperationException("cannot save a composition without a name");

            var serializer = new WagonCompositionSerializer();
            var file = Path.Combine(UserClearanceDirectory, comp.Name + ".wagcmp");
            if(File.Exists(file))
                throw new InvalidOperationException("file already exists");
            Logger.InfoFormat("Saving '{0}'", file);
            serializer.Write(comp, file);
        }

        /// <summary>
        /// Looks for the .wagcmp file first and tries the legacy .wagon3D name only when that is
        /// absent, so at most one file is deleted per call. When neither exists it throws
        /// FileNotFoundException carrying the .wagcmp path.
        /// </summary>
        public static void DeleteWagonComposition(Wagcmp comp)
        {
            if (comp == null)
                return;

            if (string.IsNullOrWhiteSpace(comp.Name))
                throw new InvalidOperationException("cannot delete a composition without a name");

            var fn1 = Path.Combine(UserClearanceDirectory, comp.Name + ".wagcmp");
            var fn2 = Path.Combine(UserClearanceDirectory, comp.Name + ".wagon3D");

            if (File.Exists(fn1))
            {
                Logger.InfoFormat("Deleting '{0}'", fn1);
                File.Delete(fn1);
            }
            else if (File.Exists(fn2))
            {
                Logger.InfoFormat("Deleting '{0}'", fn2);
                File.Delete(fn2);
            }
            else
            {
                throw new FileNotFoundException(fn1);
            }
        }

        /// <summary>
        /// NORRAVIA parameters are read only from the shared clearance folder. The iterator ends at once
        /// if that folder does not exist, and files that fail to load are logged and skipped.
        /// </summary>
        public static IEnumerable<NorraviaDynamicClearanceParameters> EnumerateNorraviaWagonParameters()
        {
            const string searchPattern = "*.norravia";

            var dir = new DirectoryInfo(CommonClearanceDirectory);
            if (!dir.Exists)
                yield break;

            foreach (var file in dir.EnumerateFiles(searchPattern).Select(f => f.FullName))
            {
                NorraviaDynamicClearanceParameters param;
                try
                {
                    param = NorraviaWagonParameterService.Load(file);
                }
                catch (Exception ex)
                {
                    Logger.Error($"Loading NORRAVIA Wagon Parameters '{file}' Failed", ex);
                    param = null;
                }

                if (param != null)
                    yield return param;
            }
        }

        /// <summary>
        /// The extension is appended to a bare star, so it must carry its own dot: ".abc" gives the
        /// pattern *.abc. Full paths are returned lazily and only from the shared folder.
        /// </summary>
        public static IEnumerable<string> EnumerateCustomClearanceProfiles(string fileExtension)
        {
            return Directory.EnumerateFiles(CommonClearanceDirectory, "*" + fileExtension);
        }

        /// <summary>
        /// Gathers every DXF path from all six profile and figure folders into a list first, then
        /// passes each file to ConvertAnyUnitToMeters. A failed file is logged and the loop goes
        /// on. The method keeps no record of having run, so each call processes all files again.
        /// </summary>
        public static void RunOnceDxfUnitsToMeters()
        {
            Logger.Warn("RunOnce DXF units update...");
            var files = new List<string>();
            files.AddRange(Directory.EnumerateFiles(CommonClearanceDirectory, "*.dxf"));
            files.AddRange(Directory.EnumerateFiles(CommonPlatformFigDirectory, "*.dxf"));
            files.AddRange(Directory.EnumerateFiles(CommonRailFigDirectory, "*.dxf"));
            files.AddRange(Directory.EnumerateFiles(UserClearanceDirectory, "*.dxf"));
            files.AddRange(Directory.EnumerateFiles(UserPlatformFigDirectory, "*.dxf"));
            files.AddRange(Directory.EnumerateFiles(UserRailFigDirectory, "*.dxf"));
            
            foreach (var filename in files)
            {
                var success = Brimeto.Rw.IO.Dxf.Legacy.BadUnitsCorrection.ConvertAnyUnitToMeters(filename);
                if (success)
                    Logger.InfoFormat(" + {0}", filename);
                else
                    Logger.ErrorFormat(" FAIL {0}", filename);
            }
        }

    }
}
