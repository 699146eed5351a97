/*
 * Chooses a clearance-profile reader by file extension from a fixed list of two readers (DXF and
 * CSV) and hands the file to it. Read calls GetReaderFor, which compares the file's extension with
 * each reader's Extension and returns the first match or null. Read then throws when no reader
 * matched. GetFilterString joins every reader's filter into one string for file dialogs.
 */
using Brimeto.Rw.IO.Dxf.Internal.ClearanceProfiles;
using System;
using System.Linq;
using System.IO;
using Brimeto.Rw.Core.ClearanceProfiles;

namespace Brimeto.Rw.IO.Dxf
{
    /// <summary>
    /// abstract base class to read clearance profile from files
    /// </summary>
    public abstract class ClearanceProfileReader
    {
        /// <summary>
        /// the file filter string of this file type
        /// </summary>
        public abstract string FileFilter { get; }

        /// <summary>
        /// the extension of this file type
        /// </summary>
        public abstract string Extension { get; }

        /// <summary>
        /// all supported readers
        /// </summary>
        private static readonly ClearanceProfileReader[] Readers =
            {
                new DxfClearanceProfileReader(),
                new CsvClearanceProfileReader()
            };

        /// <summary>
        /// gets the collective filter string with all the supported file readers
        /// </summary>
        /// <returns>the collective filter string</returns>
        public static string GetFilterString()
        {
            // Each filter is itself "description|pattern", so joining with '|' keeps the pairs in
            // step. For example, a CSV filter after another one adds "|Comma Separated
            // File|*.csv".
            return string.Join("|", Readers.Select(s => s.FileFilter));
        }

        /// <summary>
        /// gets the reader for a specific file
        /// </summary>
        /// <param name="filename">the filename to get the reader for</param>
        /// <returns>the reader for this file type</returns>
        public static ClearanceProfileReader GetReaderFor(string filename)
        {
            string extension = Path.GetExtension(filename);
            // Path.GetExtension includes the leading dot, and the string comparison is ordinal and
            // ignores case, so "x.CSV" finds the CSV reader. It returns null when nothing matches,
            // including a file with no extension.
            return Readers.FirstOrDefault(w => string.Equals(w.Extension, extension, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Reads the given file
        /// </summary>
        /// <param name="filename">the name of the file to read</param>
        /// <returns>the clearance profile from the file</returns>
        /// <exception cref="NotSupportedException">for unknown file extension</exception>
        public static IClearanceProfile Read(string filename)
        {
            ClearanceProfileReader reader = GetReaderFor(filename);
            if (reader != null)
            {
                return reader.ReadFromFile(filename);
            }

            // The unmatched filename becomes the exception message.
            throw new NotSupportedException(filename);
        }

        /// <summary>
        /// Reads a clearance profile from the specified file
        /// </summary>
        /// <param name="filename">the file name</param>
        /// <returns>the clearance profile from the file</returns>
        public abstract IClearanceProfile ReadFromFile(string filename);
    }
}
