/*
 * An alignment file set that only passes its horizontal, chainage, vertical and cant files to
 * AlignmentFiles. It adds optional global start and end stations for import.
 */
using JalneLin;

namespace Brimeto.Rw.IO.Track.Factory
{
    public class AngermeierGedoFiles : AlignmentFiles
    {
        public AngermeierGedoFiles(string horFile, string verFile, string cantFile)
            : base(horFile, verFile, cantFile) { }

        public AngermeierGedoFiles(string horFile, string chainageFile, string verFile, bool verticalRefersToChainage, string cantFile, bool cantRefersToChainage)
            : base(horFile, chainageFile, verFile, verticalRefersToChainage, cantFile, cantRefersToChainage) { }

        /// <summary>
        /// Null means no limit has been set; nothing in this class reads these values.
        /// </summary>
        public double? ImportGlobalStartStation { get; set; }

        public double? ImportGlobalEndStation { get; set; }
    }
}
