/*
 * Version 1 body of a wagon composition: one key=value line per bogie (key starting with 'B') or
 * per wagon (key starting with 'W'). Writing emits each distinct bogie object once, just before
 * the first wagon that refers to it. Wagons refer to bogies by key, so when reading, a bogie line
 * must come before any wagon line that uses it. Numbers use the invariant culture with round-trip
 * formatting, and the fields within a value are separated by '|'.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using JetBrains.Annotations;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model;

namespace Brimeto.Rw.IO.ClearanceProfiles.Dynamic.Composition
{
    internal class WagonCompositionSerializerV1 : IWagonCompositionSerializer
    {
        #region Constants

        private const char BogiePrefix = 'B';
        private const char WagonPrefix = 'W';

        private const string NullBogie = "_";

        private const NumberStyles Ns = NumberStyles.Float;

        #endregion

        public static NumberFormatInfo Nf => NumberFormatInfo.InvariantInfo;
        #region Implementation of IWagonCompositionSerializer

        public int Version => 1;

        public Wagon[] ReadWagons(TextReader r)
        {
            var bogies = new Dictionary<string, Bogie>();
            var wagons = new List<Wagon>();

            string line;
            // Reading stops at the first empty or whitespace-only line or at the end of the
            // reader; lines are told apart only by the first character of the key.
            while (!string.IsNullOrWhiteSpace(line = r.ReadLine()))
            {
                string[] split = line.Split('=');
                if (split.Length != 2)
                    throw new InvalidDataException($"Expected 'key=value', but was: '{line}'");

                string key = split[0], val = split[1];
                switch (key[0])
                {
                    case BogiePrefix:
                        // A repeated bogie key makes Dictionary.Add throw.
                        bogies.Add(key, ReadBogie(val));
                        break;
                    case WagonPrefix:
                        wagons.Add(ReadWagon(val, bogies));
                        break;
                    default:
                        throw new InvalidDataException($"Unknown content: '{line}'");
                }
            }

            return wagons.ToArray();
        }

        public void WriteWagons(Wagon[] wagons, TextWriter w)
        {
            // Reference comparison keeps two equal-valued but distinct bogies as separate keys,
            // and writes a bogie shared by two wagons only once.
            var bogie2Key = new Dictionary<Bogie, string>(new BogieReferenceComparer());
            for (int i = 0; i < wagons.Length; i++)
            {
                var wag = wagons[i];
                if (TryAddBogie(wag.RearBogie, bogie2Key, out string key))
                    w.WriteLine($"{key}={WriteBogie(wag.RearBogie)}");
                if (TryAddBogie(wag.FrontBogie, bogie2Key, out key))
                    w.WriteLine($"{key}={WriteBogie(wag.FrontBogie)}");

                // Example: wagon 0 with bogie objects a and b writes B0, B1 and then
                // W0=...|B0|...|B1|.... Wagon 1, whose rear bogie is the same b object and whose
                // front bogie is c, writes only B2 and then W1=...|B1|...|B2|....
                w.WriteLine($"{WagonPrefix}{i}={WriteWagon(wag, bogie2Key)}");
            }
        }

        #endregion

        private static bool TryAddBogie([CanBeNull] Bogie b, [NotNull] IDictionary<Bogie, string> dic, out string id)
        {
            if (b == null || dic.ContainsKey(b))
            {
                id = null;
                return false;
            }

            // Keys count up from the dictionary size, so B0, B1 and so on follow the order in
            // which the bogies are first met.
            id = $"{BogiePrefix}{dic.Count}";
            dic.Add(b, id);
            return true;
        }

        [NotNull]
        internal static string WriteBogie([NotNull] Bogie b)
        {
            return string.Format(Nf, "{0:R}|{1:R}", b.RearAxleOffset, b.FrontAxleOffset);
        }

        [NotNull]
        internal static Bogie ReadBogie([NotNull] string str)
        {
            string[] split = str.Split('|');
            if (split.Length != 2 ||
                !double.TryParse(split[0], Ns, Nf, out double rear) ||
                !double.TryParse(split[1], Ns, Nf, out double front))
                throw new InvalidDataException($"failed to parse bogie: '{str}'");

            return new Bogie(rear, front);
        }

        [NotNull]
        internal static string WriteWagon([NotNull] Wagon w, [NotNull] Dictionary<Bogie, string> bogies)
        {
            string rb = w.RearBogie == null ? NullBogie : bogies[w.RearBogie];
            string fb = w.FrontBogie == null ? NullBogie : bogies[w.FrontBogie];

            // The field order is rear offset, rear bogie key, length, front bogie key, front
            // offset, and a missing bogie is written as '_'. The lookups cannot fail here, because
            // WriteWagons adds both bogies of a wagon before writing it.
            return string.Format(Nf, "{0:R}|{1}|{2:R}|{3}|{4:R}", w.RearOffset, rb, w.Length, fb, w.FrontOffset);
        }

        [NotNull]
        internal static Wagon ReadWagon([NotNull] string str, [NotNull] IReadOnlyDictionary<string, Bogie> bogies)
        {
            string[] split = str.Split('|');
            if (split.Length != 5 ||
                !double.TryParse(split[0], Ns, Nf, out double overhangRear) ||
                !double.TryParse(split[2], Ns, Nf, out double length) ||
                !double.TryParse(split[4], Ns, Nf, out double overhangFront))
                throw new InvalidDataException($"failed to parse wagon: '{str}'");

            // An unknown bogie key makes the dictionary indexer throw KeyNotFoundException.
            var rb = split[1] == NullBogie ? null : bogies[split[1]];
            var fb = split[3] == NullBogie ? null : bogies[split[3]];

            return new Wagon(length, rb, overhangRear, fb, overhangFront);
        }
    }
}
