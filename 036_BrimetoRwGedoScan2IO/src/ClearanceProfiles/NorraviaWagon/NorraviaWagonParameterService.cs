/*
 * Reads the four NORRAVIA wagon clearance values (Kl, Gsl, Dza, Rid) from a key/value settings file and
 * builds a NorraviaDynamicClearanceParameters object from them. Load reads every entry once and finds
 * each required key through Matches, ignoring case. If any key is missing it throws, so a
 * half-filled parameter set is never returned. The values are parsed with the invariant culture,
 * so the file is read the same way on any machine locale. The class keeps no state beyond its
 * logger and constants.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.NorraviaWagon3D;
using Brimeto.Rw.GedoScan2.IO.ClearanceProfiles.Wagon3D;
using Brimeto.Rw.IO.IniFiles;

namespace Brimeto.Rw.GedoScan2.IO.ClearanceProfiles.NorraviaWagon
{
    /// <summary>
    /// A loader for <see cref="NorraviaDynamicClearanceParameters"/>.
    /// </summary>
    public static class NorraviaWagonParameterService
    {
        #region Constants
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(NorraviaWagonParameterService));

        /// <summary>
        /// The file extension for the ini file.
        /// </summary>
        public const string FileExtension = ".norravia";

        /// <summary>
        /// The file filter string for file dialogs.
        /// </summary>
        public const string FileFilter = "NORRAVIA Wagon Parameters" + "|*" + FileExtension;
        
        /// <summary>
        /// Keys looked up in the file; Matches ignores case, so "kl", "KL" and "Kl" all count as
        /// the same key.
        /// </summary>
        private const string KeyKl = "Kl";
        private const string KeyGsl = "Gsl";
        private const string KeyDza = "Dza";
        private const string KeyRid = "Rid";

        #endregion Constants

        /// <summary>
        /// Loads the ini file from the specified filename. It has to have
        /// <see cref="FileExtension"/> as extension.
        /// </summary>
        /// <param name="filename">The ini filename.</param>
        /// <returns>The ini parameters.</returns>
        public static NorraviaDynamicClearanceParameters Load(string filename)
        {
            Logger.InfoFormat("Loading '{0}'", filename);
            using var reader = new IniStreamReader(filename);
            // Materialized once so the four lookups below search the same in-memory array rather
            // than enumerating ReadEntries again for each key.
            var entries = reader.ReadEntries().ToArray();
            
            // ReSharper disable once SuggestVarOrType_Elsewhere
            var keyKl = entries.FirstOrDefault(f => Matches(f, KeyKl));
            // ReSharper disable once SuggestVarOrType_Elsewhere
            var keyGsl = entries.FirstOrDefault(f => Matches(f, KeyGsl));
            // ReSharper disable once SuggestVarOrType_Elsewhere
            var keyDza = entries.FirstOrDefault(f => Matches(f, KeyDza));
            // ReSharper disable once SuggestVarOrType_Elsewhere
            var keyRid = entries.FirstOrDefault(f => Matches(f, KeyRid));

            // All four keys are required and none has a default; a single missing key throws
            // InvalidDataException naming the file.
            if (keyKl == null || keyGsl == null || keyDza == null || keyRid == null)
            {
                throw new InvalidDataException("Missing NORRAVIA entry in " + filename);
            }

            // Parsing uses the invariant culture, so "2.5" reads as 2.5 even on a machine whose
            // locale writes decimals with a comma. Text that is not a number makes double.Parse
            // throw FormatException, which reaches the caller unhandled.
            NumberFormatInfo format = NumberFormatInfo.InvariantInfo;
            double kl = double.Parse(keyKl.Value, format);
            double gsl = double.Parse(keyGsl.Value, format);
            double dza = double.Parse(keyDza.Value, format);
            double rid = double.Parse(keyRid.Value, format);
            NorraviaDynamicClearanceParameters parameters = new NorraviaDynamicClearanceParameters(filename, kl, gsl, dza, rid);
            Logger.Info("  " + parameters);
            return parameters;
        }

        /// <summary>
        /// Compares an entry's key with the wanted key ordinally and case-insensitively, so no
        /// culture-specific casing rules apply.
        /// </summary>
        private static bool Matches(IniEntry f, string key)
        {
            return string.Equals(f.Key, key, StringComparison.OrdinalIgnoreCase);
        }
    }
}
