/*
 * Stored settings may name files below the 32-bit program folder ("Program Files (x86)") from an
 * older installation. Ensure64BitPath points such a path at the same file below the 64-bit
 * program folder when the file is found only there.
 */
using System;
using System.IO;

namespace ValraVan.Core.Fix64BitPaths
{
    public static class PathHelper
    {
        private const string ProgramFilesX86 = @"\Program Files (x86)\";
        private const string ProgramFiles = @"\Program Files\";

        /// <summary>
        /// Returns the path unchanged when it is empty, exists, or does not lie below the 32-bit
        /// program folder, or when the 64-bit counterpart does not exist either.
        /// </summary>
        public static string Ensure64BitPath(string path)
        {
            if (string.IsNullOrEmpty(path) || File.Exists(path) || Directory.Exists(path))
                return path;
            var index = path.IndexOf(ProgramFilesX86, StringComparison.OrdinalIgnoreCase);
            if (index < 0)
                return path;
            var path64 = path.Substring(0, index) + ProgramFiles + path.Substring(index + ProgramFilesX86.Length);
            return File.Exists(path64) || Directory.Exists(path64) ? path64 : path;
        }
    }
}
