/*
 * Scans a root folder and its subfolders for .stn files and loads each one as a StationFile. It
 * passes itself to every StationFile so that the file can use RootPath to find a config file. A
 * file that fails to load does not stop the scan: its exception is recorded under its path. The
 * default constructor uses a fixed folder under the common application data path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

namespace Brimeto.Rw.IO.BrimetoAccess.StationFiles
{
    public class StationFileManager
    {
        private readonly List<StationFile> _stationFiles;
        /// <summary>
        /// Keyed by the full path returned by Directory.GetFiles, so each failed file appears once
        /// with the exception its constructor threw.
        /// </summary>
        public Dictionary<string, Exception> Exceptions { get; } = new Dictionary<string, Exception>();

        public StationFileManager() : this(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Brimeto\\Brimeto Data")
        { }

        /// <summary>
        /// Gets a list of all station files that have been successfully loaded
        /// </summary>
        public IEnumerable<StationFile> StationFiles => _stationFiles;

        /// <summary>
        /// Creates an instance of this class by loading all station files from a specified directory
        /// </summary>
        /// <param name="rootPath">The root directory</param>
        public StationFileManager(string rootPath)
        {
            _stationFiles = new List<StationFile>();
            // Must be set before the loop, because each StationFile reads RootPath during its
            // construction.
            RootPath = rootPath;
            // A missing root folder gives an empty list and no recorded exceptions.
            if (Directory.Exists(rootPath))
            {
                foreach (var filename in Directory.GetFiles(rootPath, "*.stn", SearchOption.AllDirectories))
                {
                    try
                    {
                        _stationFiles.Add(new StationFile(this, filename));
                    }
                    catch (Exception e)
                    {
                        Exceptions.Add(filename, e);
                    }
                }
            }
        }

        /// <summary>
        /// The root directory that is searched for station files
        /// </summary>
        public string RootPath { get; }
    }
}
