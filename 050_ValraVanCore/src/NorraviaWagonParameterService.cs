/*
 * Reads a NORRAVIA wagon parameter file in INI form and turns four required numeric entries into a
 * NorraviaDynamicClearanceParameters object. The entries are found by key alone, and each numeric value
 * is parsed with the invariant culture.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.NorraviaWagon3D;
using Brimeto.Rw.IO.IniFiles;

namespace ValraVan.Core
{
    /// <summary>
    /// Loads NORRAVIA wagon parameter files.
    /// </summary>
    public static class NorraviaWagonParameterService
    {
        public const string FileExtension = ".norravia";
        public const string FileFilter = "NORRAVIA Wagon Parameters|*" + FileExtension;

        private const string KeyKl = "Kl";
        private const string KeyGsl = "Gsl";
        private const string KeyDza = "Dza";
        private const string KeyRid = "Rid";

        /// <summary>
        /// Takes the first entry for each of the four keys, ignoring case. If any key is absent, it
        /// throws InvalidDataException; a value that is not a number makes double.Parse throw
        /// instead. The reader is disposed whether this method returns or throws.
        /// </summary>
        public static NorraviaDynamicClearanceParameters Load(string filename)
        {
            using (IniStreamReader reader = new IniStreamReader(filename))
            {
                IniEntry[] entries = reader.ReadEntries().ToArray();
                IniEntry kl = entries.FirstOrDefault(f => Matches(f, KeyKl));
                IniEntry gsl = entries.FirstOrDefault(f => Matches(f, KeyGsl));
                IniEntry dza = entries.FirstOrDefault(f => Matches(f, KeyDza));
                IniEntry rid = entries.FirstOrDefault(f => Matches(f, KeyRid));

                if (kl == null || gsl == null || dza == null || rid == null)
                    throw new InvalidDataException("Missing NORRAVIA entry in " + filename);

                // Invariant parsing means "1.5" reads as one and a half on every machine, whatever
                // its regional settings.
                NumberFormatInfo format = NumberFormatInfo.InvariantInfo;
                double pufferEmin = double.Parse(kl.Value, format);
                double pufferEmax = double.Parse(gsl.Value, format);
                double bogieDistance = double.Parse(dza.Value, format);
                double excessLength = double.Parse(rid.Value, format);

                return new NorraviaDynamicClearanceParameters(filename, pufferEmin, pufferEmax, bogieDistance, excessLength);
            }
        }

        static bool Matches(IniEntry f, string key)
        {
            return String.Equals(f.Key, key, StringComparison.OrdinalIgnoreCase);
        }
    }
}
