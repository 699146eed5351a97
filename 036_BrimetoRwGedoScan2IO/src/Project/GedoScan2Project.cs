/*
 * Manages one project on disk: a .gs2 XML file written with DataContractSerializer, plus a folder
 * of the same name that holds the numbered data folders and the point database. It also manages
 * two locks: a project.lock file in that folder and an open handle on the .gs2 itself. CreateNew
 * and OpenExisting take the folder lock first, then either build a fresh instance or migrate and
 * deserialize the file. Both then go through Initialize, which sets paths, creates folders, opens
 * the database and locks the .gs2. Save and Close write the XML through a temp file and then save
 * the database, and only one instance may be Current at a time until Close clears it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.GedoScan2.IO.Exceptions;
using Brimeto.Rw.GedoScan2.IO.Project.Analysis;
using Brimeto.Rw.GedoScan2.IO.Project.Measurement;
using Brimeto.Rw.GedoScan2.IO.Project.SDE;
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.IO.Project
{
    /// <summary>
    /// Ensapsulates project metadata information 
    /// 
    /// - uses file system store for file based data (scan data, intermediate or tracks)
    /// - uses sde store for per-point data
    /// - type of store identified by folder name
    /// - all sub-folders located in base folder
    /// </summary>
    [DataContract(Namespace = "urn:Brimeto.Rw.GedoScan2", Name = "GedoScan2Project")]
    public class GedoScan2Project
    {
        /// <summary>
        /// Stamped into every saved file and compared by
        /// GedoScan2ProjectMigration.ProjectFileNeedsMigration. A file holding a smaller number
        /// goes through every migration whose target is above its number before it is deserialized.
        /// </summary>
        internal const int CurrentDataContractVersion = 5;

        private static GedoScan2Project _current;
        /// <summary>
        /// Current project opened. This property is set while opening a project and cleared when closing it.
        /// A project can be opened only once and only one project can be open. Therfore it is also a singleton
        /// </summary>
        public static GedoScan2Project Current
        {
            get => _current;
            private set
            {
                // Null always clears, so Close can reset it. Assigning a project while another is
                // set throws NotSupportedException, so CreateNew and OpenExisting throw at their
                // assignment step while a project is already Current.
                if (value is null)
                {
                    _current = null;
                    return;
                }

                if (_current is not null)
                    throw new NotSupportedException("Singleton");

                _current = value;
            }
        }
        /// <summary>
        /// The initializer only applies to instances built by the constructor.
        /// DataContractSerializer skips constructors, so a loaded project carries the version read
        /// from its file until SaveProjectToFile overwrites it.
        /// </summary>
        [DataMember(IsRequired = true, Order = 0, Name = "DataContractVersion")]
        private int _dataContractVersion = CurrentDataContractVersion;

        /// <summary>
        /// Open FileStream on the .gs2 that LockProjectFile sets while the project is open;
        /// SaveProjectToFile releases and reopens it around each write.
        /// </summary>
        [IgnoreDataMember]
        private IDisposable _fileLock;
        [IgnoreDataMember]
        private string _exportCurrentDirectory;

        [IgnoreDataMember]
        private SdeContext _sdeContext;


        /// <summary>
        /// Keyed by scan id. Validate requires every key to equal the ScanId of its entry, and
        /// ValidateSdeMetadata compares the keys with the scan ids in the database.
        /// </summary>
        [DataMember(IsRequired = true, Order = 1, Name = "SdeMetaDataDictionary")]
        private SdeMetaDataDictionary _sdeMetaDataDictionary;

        [DataMember(IsRequired = true, Order = 2, Name = "Analysis3DMetadata")]
        private List<Analysis3DMetadataEntry> _analysis3DMetadata;

        /// <summary>
        /// Optional here and in the next member, so files without them still load; Initialize
        /// replaces a null list with an empty one.
        /// </summary>
        [DataMember(IsRequired = false, Order = 3, Name = "MeasurementMetadata")]
        private List<MeasurementMetadata> _measurementsMetadata;

        [DataMember(IsRequired = false, Order = 4, Name = "MeasurementParentMetaData")]
        private List<MeasurementParentMetaData> _measurementParentMetadata;

        /// <summary>
        /// Creates a new project based on the given filename
        /// </summary>
        public static GedoScan2Project CreateNew(string filename)
        {
            // Normalised first so the existence check, the project folder and Filename all refer
            // to the same absolute path.
            filename = Path.GetFullPath(filename);
            var projectDirectory = GetProjectDirectory(filename);
            // When a project already exists, its lock is taken and released first, which throws if
            // another holder has it, so a project in use is not deleted; only then are its folder
            // and .gs2 removed.
            if (File.Exists(filename))
            {
                GetLockFileAndThrowIfNotLocked(projectDirectory).Dispose();
                projectDirectory.Delete(recursive: true);
                File.Delete(filename);
            }

            // Recreates the folder deleted above, since GetLockFileAndThrowIfNotLocked creates it,
            // and this lock is kept until Close.
            var lockFile = GetLockFileAndThrowIfNotLocked(projectDirectory);

            GedoScan2Project project = null;
            try
            {
                project = new GedoScan2Project(filename, lockFile);
                // Points the export location at the project's 8_Export folder so the first saved file
                // already holds a value.
                project.ExportCurrentDirectory = project.ExportDirectory;
                // LockProjectFile in Initialize has already created an empty .gs2, so this first save
                // takes the temp-and-replace path and leaves a hidden .bck of that empty file.
                project.Save();
                Current = project;
            }
            catch
            {
                project?.ReleaseOpenHandles();
                lockFile.Dispose();
                throw;
            }
            return project;
        }

        /// <summary>
        /// Calculates where the project should be stored as given filename.
        /// </summary>
        private static DirectoryInfo GetProjectDirectory(string filename)
        {
            // Uses the same directory and name outputs as Initialize, so the folder returned here
            // is the one that becomes WorkingDirectory and holds project.lock.
            FileUtils.SplitFilename(filename, out var basedir, out var fullname, out _);
            return new DirectoryInfo(Path.Combine(basedir, fullname));
        }

        /// <summary>
        /// Opens an existing project based on the given filename
        /// </summary>
        public static GedoScan2Project OpenExisting(string filename)
        {
            // The lock is taken before the file is read, so migration and deserialization do not
            // run while another holder has project.lock.
            var lockFile = GetLockFileAndThrowIfNotLocked(GetProjectDirectory(filename));
            // Deserialization neither sets paths nor opens the database; Initialize completes the
            // loaded instance the same way the constructor completes a new one.
            GedoScan2Project project = null;
            try
            {
                project = LoadProjectAndMigrate(filename);
                project.Initialize(filename, lockFile);
                Current = project;
            }
            catch
            {
                project?.ReleaseOpenHandles();
                lockFile.Dispose();
                throw;
            }
            return project;
        }

        /// <summary>
        /// Define as exported string so it is readable to XmlSerializer.Deserialize()
        /// This allows to inspect an opened project without handling the relative base path.
        /// This is a temporary variable and does not represent a directory.
        /// </summary>
        [DataMember(IsRequired = false, Order = 5, Name = "ExportDirectory")]
        public string ExportCurrentDirectory
        {
            // Falls back to the 8_Export folder when the stored path is null or does not exist on
            // this machine.
            get => Directory.Exists(_exportCurrentDirectory) ? _exportCurrentDirectory : ExportDirectory;
            set
            {
                // Strips the long-path prefix so a plain path is stored, for example \\?\D:\out
                // becomes D:\out.
                if (value != null && value.StartsWith(@"\\?\"))
                {
                    value = value.Remove(0, @"\\?\".Length);
                }

                _exportCurrentDirectory = value;
            }
        }

        public string BaseDirectory { get; private set; }
        public string WorkingDirectory { get; private set; }
        public string Filename { get; private set; }
        public string ProjectName { get; private set; }
        public LockFile LockFile { get; private set; }

        #region Subfolder paths
        public string ScanDataDirectory => Path.Combine(WorkingDirectory, "1_ScanData");
        public string PreprocessedDirectory => Path.Combine(WorkingDirectory, "2_Preprocessed");
        public string TracksDirectory => Path.Combine(WorkingDirectory, "3_Tracks");
        public string DatabaseDirectory => Path.Combine(WorkingDirectory, "4_Database");
        public string ImagesDirectory => Path.Combine(WorkingDirectory, "4_Images");
        public string SdeDatabaseFilename => Path.Combine(DatabaseDirectory, "sde.sdb");
        public string SqlDatabaseFilename => Path.Combine(DatabaseDirectory, "GedoScanOffice2.db");
        public string ProfilesDirectory => Path.Combine(WorkingDirectory, "5_Profiles");
        public string FixPointDirectory => Path.Combine(WorkingDirectory, "6_ReferencePoints");
        public string CalibrationDirectory => Path.Combine(WorkingDirectory, "7_Calibrations");
        public string ExportDirectory => Path.Combine(WorkingDirectory, "8_Export");
        public string ObjectDirectory => Path.Combine(WorkingDirectory, "9_Objects");
        public string TemplatesDirectory => Path.Combine(WorkingDirectory, "10_Templates");
        #endregion

        public Dictionary<System.Guid, SdeScanMetaData> SdeMetaDataDictionary => _sdeMetaDataDictionary;
        public List<Analysis3DMetadataEntry> Analysis3DMetadata => _analysis3DMetadata;
        public List<MeasurementMetadata> MeasurementsMetadata => _measurementsMetadata;
        public List<MeasurementParentMetaData> MeasurementParentMetaData => _measurementParentMetadata;
        /// <summary>
        /// Null until Initialize has opened the SDE context, so ValidateSdeMetadata and Save need
        /// an initialized project.
        /// </summary>
        public Sde.Database Database => _sdeContext?.Database;

        /// <summary>
        /// Cross-checks ids in both directions. Ids recorded in the project but absent from the
        /// database raise the Missing exceptions, and database ids unknown to the project raise the
        /// Unknown exceptions. Scan ids are checked before cloud ids, and the first failing check
        /// ends the method.
        /// </summary>
        public void ValidateSdeMetadata()
        {
            // Scan Id
            var sdeIds = Database.GetScanIdList().Select(scan => scan.Id).ToList();
            var projectIds = SdeMetaDataDictionary.Keys.ToList();
            var notInProject = projectIds.Where(pid => !sdeIds.Contains(pid)).ToList();
            var notInSde = sdeIds.Where(sid => !projectIds.Contains(sid)).ToList();
            if (notInProject.Count > 0)
                throw new ProjectHasMissingScanIdsException(notInProject);
            if (notInSde.Count > 0)
                throw new ProjectHasUnknownScanIdsException(notInSde);

            // Cloud ID
            sdeIds = Database.GetCloudIdList().Select(s => s.Id).ToList();
            // Regular and inspection clouds together form the database side, so a project cloud id
            // matching either kind passes.
            sdeIds.AddRange(Database.GetInspectionCloudIdList().Select(s => s.Id));

            // Entries with null or empty Clouds add nothing. For example, entries with clouds
            // {a,b} and {c} give project ids a, b, c, and a database holding a, b, c, d fails with
            // d reported as unknown.
            projectIds = Analysis3DMetadata
                .Where(w => w.Clouds is not null && w.Clouds.Count > 0)
                .SelectMany(s => s.Clouds, (Analysis3DMetadataEntry _, Analysis3DCloudEntry c) => c.DatabaseId).ToList();
            notInProject = projectIds.Where(pid => !sdeIds.Contains(pid)).ToList();
            notInSde = sdeIds.Where(sid => !projectIds.Contains(sid)).ToList();
            if (notInProject.Count > 0)
                throw new ProjectHasMissingCloudIdsException(notInProject);
            if (notInSde.Count > 0)
                throw new ProjectHasUnknownCloudIdsException(notInSde);
        }

        /// <summary>
        /// Used by CreateNew for a fresh project; loaded projects skip this and call Initialize
        /// directly.
        /// </summary>
        internal GedoScan2Project(string filename, LockFile lockFile)
        {
            Initialize(filename, lockFile);
        }

        private void Initialize(string filename, LockFile lockFile)
        {
            // The caller must already hold the lock; Initialize only records it, and Close later
            // disposes it.
            System.ArgumentNullException.ThrowIfNull(lockFile, nameof(lockFile));
            if (!lockFile.HasLock)
                throw new System.ArgumentException("Invalid lock: " + lockFile);

            LockFile = lockFile;

            // Prepare structure paths for file based storage
            FileUtils.SplitFilename(filename, out var dir, out var name, out var ext);

            // These checks run before any path property is set or any subfolder is created, so a
            // bad filename leaves only the lock recorded.
            if (ext == null || ext != ".gs2")
            {
                throw new System.ArgumentException($"Given filename '{filename}' does not end with '{".gs2"}'", nameof(filename));
            }
            if (!Directory.Exists(dir))
            {
                throw new DirectoryNotFoundException($"Directory '{dir}' from given filename '{filename}' does not exist");
            }
            if (string.IsNullOrEmpty(name))
            {
                throw new System.ArgumentException($"Invalid filename '{filename}'", nameof(filename));
            }

            Filename = Path.GetFullPath(filename);
            BaseDirectory = dir;
            WorkingDirectory = Path.Combine(dir, name);
            ProjectName = name;

            // Deserialization skips constructors and field initializers, and older files may omit
            // the optional members, so any collection still null becomes empty here.
            _sdeMetaDataDictionary ??= new SdeMetaDataDictionary();
            _analysis3DMetadata ??= new List<Analysis3DMetadataEntry>();
            _measurementsMetadata ??= new List<MeasurementMetadata>();
            _measurementParentMetadata ??= new List<MeasurementParentMetaData>();

            // Runs before the subfolders and database are created, so a corrupted dictionary
            // aborts opening without creating them.
            Validate();

            // Create file system folders
            Directory.CreateDirectory(WorkingDirectory);
            Directory.CreateDirectory(ScanDataDirectory);
            Directory.CreateDirectory(PreprocessedDirectory);
            Directory.CreateDirectory(TracksDirectory);
            Directory.CreateDirectory(DatabaseDirectory);
            Directory.CreateDirectory(ImagesDirectory);
            Directory.CreateDirectory(ProfilesDirectory);
            Directory.CreateDirectory(FixPointDirectory);
            Directory.CreateDirectory(CalibrationDirectory);
            Directory.CreateDirectory(ExportDirectory);
            Directory.CreateDirectory(ObjectDirectory);

            // Initialize storages
            _sdeContext = SdeContext.OpenOrCreate(SdeDatabaseFilename);

            // Lock project file
            LockProjectFile();
        }

        /// <summary>
        /// A key differing from its entry's ScanId is reported as XmlException because the
        /// dictionary comes from the project file. This runs on open and before every save.
        /// </summary>
        internal void Validate()
        {
            foreach (var (key, scanMetaData) in SdeMetaDataDictionary)
            {
                if (scanMetaData.ScanId != key)
                {
                    throw new XmlException($"Corrupted {typeof(SdeScanMetaData)} entry has Key={key} but ScanId={scanMetaData.ScanId}");
                }
            }
        }

        private static void SaveProjectToFile(GedoScan2Project gedoScan2Project)
        {
            // Every save writes the current version, so a migrated file carries the current number
            // on disk from its next save.
            gedoScan2Project._dataContractVersion = CurrentDataContractVersion;

            var tempfilename = Path.Combine(gedoScan2Project.BaseDirectory, gedoScan2Project.ProjectName + ".temp");
            var filename = Path.Combine(gedoScan2Project.BaseDirectory, gedoScan2Project.ProjectName + ".gs2");
            var backupfilename = Path.Combine(gedoScan2Project.BaseDirectory, gedoScan2Project.ProjectName + ".bck");

            // Unlock Project File to save write in it
            gedoScan2Project.UnlockProjectFile();

            try
            {
                // Without an existing file there is nothing to back up, so the XML goes straight
                // to the target.
                if (!File.Exists(filename))
                {
                    WriteProjectXml(gedoScan2Project, filename);
                }
                else
                {
                    // Otherwise the XML goes to ProjectName.temp and File.Replace swaps it in,
                    // keeping the previous file as ProjectName.bck. A write that throws therefore
                    // leaves the old .gs2 unchanged.
                    WriteProjectXml(gedoScan2Project, tempfilename);
                    File.Replace(tempfilename, filename, backupfilename);
                    File.SetAttributes(backupfilename, FileAttributes.Hidden);
                }
            }
            finally
            {
                // Lock project file again
                gedoScan2Project.LockProjectFile();
            }
        }

        private static void WriteProjectXml(GedoScan2Project gedoScan2Project, string filename)
        {
            var settings = new XmlWriterSettings
            {
                Indent = true,
                OmitXmlDeclaration = false,
                Encoding = System.Text.Encoding.UTF8
            };

            // File.Create truncates a leftover temp file, and WriteThrough asks the system to
            // write through its cache before File.Replace swaps the file in.
            using var fs = File.Create(filename, bufferSize: 4096, FileOptions.WriteThrough);
            using var writer = XmlWriter.Create(fs, settings);

            // Root element name and namespace come from the DataContract attribute on this class,
            // and verifyObjectName checks them when loading.
            var serializer = new DataContractSerializer(typeof(GedoScan2Project));
            serializer.WriteObject(writer, gedoScan2Project);
        }

        /// <summary>
        /// Retreives a Project from the filename.
        /// For easier readable serialized string, the relative path must be exported and not stored.
        /// </summary>
        private static GedoScan2Project LoadProjectAndMigrate(string filename)
        {
            // Migrations rewrite the file on disk before this method reads it, so the serializer
            // below sees the migrated XML.
            if (GedoScan2ProjectMigration.ProjectFileNeedsMigration(filename, out var dataContractVersion))
            {
                GedoScan2ProjectMigration.RunAllRequiredMigrations(filename, dataContractVersion);
            }

            using var reader = XmlReader.Create(filename);
            var serializer = new DataContractSerializer(typeof(GedoScan2Project));
            // With verifyObjectName, ReadObject throws when the root element is not
            // GedoScan2Project in the urn:Brimeto.Rw.GedoScan2 namespace.
            return (GedoScan2Project)serializer.ReadObject(reader, verifyObjectName: true);
        }

        private static LockFile GetLockFileAndThrowIfNotLocked(DirectoryInfo projectDirectory)
        {
            // Creating the folder here lets CreateNew lock a project whose folder does not exist
            // yet.
            if (!projectDirectory.Exists)
                projectDirectory.Create();

            var lockFileName = Path.Combine(projectDirectory.FullName, "project.lock");
            var lockFile = new LockFile(lockFileName);

            // A lock that is not held but is flagged IsLeftFromCrash gets exactly one retry; in
            // every other unheld case ThrowIfNotLocked throws.
            if (!lockFile.HasLock && lockFile.IsLeftFromCrash)
            {
                lockFile.Dispose(); // remove leftover
                lockFile = new LockFile(lockFileName); // retry locking
            }

            lockFile.ThrowIfNotLocked();
            return lockFile;
        }

        private void LockProjectFile()
        {
            // Initialize sets Filename just before calling this; without it,
            // InvalidOperationException is thrown.
            var filename = Filename ?? throw new InvalidOperationException();
            // Opens the existing file or creates an empty one. The stream stays open with sharing
            // limited to write access, so other opens that ask for read access fail while the
            // project is open.
            _fileLock = File.Exists(filename)
                ? new FileStream(filename, FileMode.Open, FileAccess.ReadWrite, FileShare.Write)
                : new FileStream(filename, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Write);
        }

        private void UnlockProjectFile()
        {
            // Clearing the field makes a repeated call do nothing.
            _fileLock?.Dispose();
            _fileLock = null;
        }

        private void ReleaseOpenHandles()
        {
            _sdeContext?.Dispose();
            UnlockProjectFile();
        }

        public void Save()
        {
            // Validate runs first so a corrupted dictionary is never written, then the XML, then
            // the database; if the XML write throws, the database is not saved.
            Validate();
            SaveProjectToFile(this);
            Database.Save();
        }

        public void Close()
        {
            // The finally block releases project.lock and the .gs2 handle and clears Current even
            // when Save throws.
            try
            {
                Save();
            }
            finally
            {
                _sdeContext?.Dispose();
                LockFile.Dispose();
                _fileLock?.Dispose();
                Current = null;
            }
        }
        public override string ToString() => ProjectName;
    }
}
