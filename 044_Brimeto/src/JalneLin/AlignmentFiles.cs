/*
 * Collects the file paths that describe a track alignment and checks that each named file exists
 * at the moment it is set. The constructors fix the horizontal, vertical and cant files plus an
 * optional chainage file. The gauge extension, precamber and cant offset files are added
 * afterwards through setters. Every "refers to chainage" flag reads as true only while a chainage
 * file is present.
 */
using System;
using System.IO;

namespace JalneLin
{
    public class AlignmentFiles
    {
        private readonly string _horizontalFile = null;
        private readonly string _chainageFile;
        private readonly string _verticalFile;
        private readonly bool _verticalRefersToChainage;
        private readonly string _cantFile;
        private readonly bool _cantRefersToChainage;
        /// <summary>
        /// Optional files stay null until their setter runs, and an empty string marks an explicit
        /// clear. The getters report both states as an empty string, so callers cannot tell them
        /// apart.
        /// </summary>
        private string _gaugeExtensionFile = null;
        private bool _gaugeExtensionRefersToChainage = false;
        private string _precamberFile = null;
        private string _cantOffsetFile = null;

        /// <summary>
        /// Without a chainage file the vertical and cant data can only refer to the horizontal
        /// alignment, so both flags are fixed to false.
        /// </summary>
        public AlignmentFiles(string horFile, string verFile, string cantFile)
        {
            _horizontalFile = CheckFile(horFile);
            _chainageFile = String.Empty;
            _verticalFile = CheckFile(verFile);
            _verticalRefersToChainage = false;
            _cantFile = CheckFile(cantFile);
            _cantRefersToChainage = false;
        }

        public AlignmentFiles(string horFile, string chainageFile, string verFile,
            bool verticalRefersToChainage, string cantFile, bool cantRefersToChainage)
        {
            // The comparison ignores case, so "Track.txt" and "track.TXT" are rejected as the same
            // file. It runs before any existence check, so this error is raised even when a file
            // is also missing.
            if (String.Equals(horFile, chainageFile, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Horizontal and Chainage file are the same");
            }

            _horizontalFile = CheckFile(horFile);
            _verticalFile = CheckFile(verFile);
            _cantFile = CheckFile(cantFile);

            // A null or empty chainage path is allowed and means no chainage file. In that case
            // the two flags passed in are discarded.
            if (!String.IsNullOrEmpty(chainageFile))
            {
                _chainageFile = CheckFile(chainageFile);
                _verticalRefersToChainage = verticalRefersToChainage;
                _cantRefersToChainage = cantRefersToChainage;
            }
            else
            {
                _chainageFile = String.Empty;
                _verticalRefersToChainage = false;
                _cantRefersToChainage = false;
                return;
            }
        }

        public void SetGaugeExtension(string file, bool refersToChainage)
        {
            // A null or empty path clears the gauge extension and its flag instead of raising an
            // error.
            if (String.IsNullOrEmpty(file))
            {
                _gaugeExtensionFile = String.Empty;
                _gaugeExtensionRefersToChainage = false;
            }
            else
            {
                _gaugeExtensionFile = CheckFile(file);
                _gaugeExtensionRefersToChainage = refersToChainage;
            }
        }

        public void SetPrecamber(string file)
        {
            // A non-empty path must exist, otherwise CheckFile throws and the previous value is
            // kept.
            _precamberFile = String.IsNullOrEmpty(file) ? String.Empty : CheckFile(file);
        }

        public void SetCantOffset(string file)
        {
            _cantOffsetFile = String.IsNullOrEmpty(file) ? String.Empty : CheckFile(file);
        }

        public string HorizontalFile
        {
            get { return _horizontalFile; }
        }

        public string ChainageFile
        {
            get { return _chainageFile; }
        }

        public bool HasChainage
        {
            get { return !String.IsNullOrEmpty(ChainageFile); }
        }

        public string VerticalFile
        {
            get { return _verticalFile; }
        }

        /// <summary>
        /// ANDing with HasChainage keeps the flag false whenever no chainage file exists, whatever
        /// value was stored.
        /// </summary>
        public bool VerticalRefersToChainage
        {
            get { return HasChainage && _verticalRefersToChainage; }
        }

        public string CantFile
        {
            get { return _cantFile; }
        }

        public bool CantRefersToChainage
        {
            get { return HasChainage && _cantRefersToChainage; }
        }

        public string GaugeExtensionFile
        {
            get { return _gaugeExtensionFile ?? String.Empty; }
        }

        public bool GaugeExtensionRefersToChainage
        {
            get { return HasChainage && _gaugeExtensionRefersToChainage; }
        }

        public string PrecamberFile
        {
            get { return _precamberFile ?? String.Empty; }
        }

        public string CantOffsetFile
        {
            get { return _cantOffsetFile ?? String.Empty; }
        }

        /// <summary>
        /// File.Exists returns false for null, empty or malformed paths as well as for missing
        /// files, so all of these raise FileNotFoundException with the path as its message. On
        /// success the same string is returned so it can be assigned directly.
        /// </summary>
        private static string CheckFile(string file)
        {
            if (!File.Exists(file))
            {
                throw new FileNotFoundException(file);
            }

            return file;
        }
    }
}
