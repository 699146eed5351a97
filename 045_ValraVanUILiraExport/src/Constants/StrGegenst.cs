/*
 * Maps a trackside object name to its position in a fixed list, accepting either the proper German
 * spelling or a spelling with non-ASCII letters removed. Two parallel arrays hold the entries in
 * the same order, so one index names the object whichever spelling matched. Find tries the proper
 * spellings first and then the simplified ones. ToAscii builds a simplified string by dropping
 * every character above 0x7F, and its result can be passed to Find.
 */
using System;
using System.Linq;

namespace ValraVan.UI.LiraExport.Constants
{
    public static class StrGegenst
    {
        /// <summary>
        /// The proper spellings. The position of each entry is the index Find returns, so
        /// inserting, removing or reordering an entry shifts the index of every later object, and
        /// the same change must be made in AsciiValues.
        /// </summary>
        public static readonly string[] DisplayValues =  {
           "Abspannseil",
            "Absperrung",
            "Ampel",
            "Andreaskreuz",
            "Anschluss",
            "Antenne",
            "Anzeigetafel",
            "Aufzug",
            "Ausleger",
            "Aussteigebühne",
            "Blinklichtanlage",
            "Bremsprobesäule",
            "Brücke",
            "Bstg",
            "BÜ-Einschaltkasten",
            "BÜ-Tafel",
            "Dach",
            "Drehkreuz",
            "Einschaltkontakt",
            "Fahrsperre",
            "Felswand",
            "Fernsprecher",
            "Fundament",
            "Gasbehälter",
            "Gebäude",
            "Geländer",
            "Gleis Nr Tafel",
            "Gleisabstand",
            "Gleisbremse",
            "Gleissperre",
            "Hemmschuhhalter",
            "Hydrant",
            "Kabel",
            "Kabelkanal",
            "Kamera",
            "Kante ohne Engstelle",
            "Kantenstein",
            "Kasten",
            "km Stein",
            "km Tafel",
            "Krananlage",
            "Lademaß",
            "Lampe",
            "Lautsprecher",
            "Leitplanke",
            "Lichtmast",
            "LZB-Tafel",
            "Mast",
            "Mauer",
            "Pfeiler",
            "Pfosten",
            "Prellbock",
            "Rampe",
            "Rohr",
            "Rufsäule",
            "Schacht",
            "Schallschutzwand",
            "Schalter",
            "Schalthaus",
            "Schaltschrank",
            "Schienenfestpunkt",
            "Schild",
            "Schlauchhalter",
            "Schotterfang",
            "Schranke",
            "Schuppen",
            "Schutzschiene",
            "Seilzuggewicht",
            "Seilzughalterung",
            "Seilzugkasten",
            "Sensor",
            "Signal",
            "Signalbrücke",
            "Sockel",
            "Solarkollektor",
            "Sonstige",
            "Spiegel",
            "Streugutbehälter",
            "Stromschiene",
            "Stützmauer",
            "Tankanlage",
            "Tor",
            "Trennkasten",
            "Treppe",
            "TU",
            "Uhr",
            "Umstellgewicht",
            "Vorheizanlage",
            "Wasserkran",
            "Widerlager",
            "Wn-Antrieb",
            "Wn-Schild",
            "Wn-Signal",
            "Zaun",
            "Zuganzeiger"
        };

        /// <summary>
        /// The simplified spellings, one for each entry of DisplayValues at the same position. For
        /// example, index 12 is "Brücke" there and "Brcke" here. Both arrays must keep equal length
        /// and order, because Find returns an index into whichever array matched.
        /// </summary>
        public static readonly string[] AsciiValues =  {
           "Abspannseil",
            "Absperrung",
            "Ampel",
            "Andreaskreuz",
            "Anschlu",
            "Antenne",
            "Anzeigetafel",
            "Aufzug",
            "Ausleger",
            "Auteigebhne",
            "Blinklichtanlage",
            "Bremsprobesule",
            "Brcke",
            "Bstg",
            "B-Einschaltkasten",
            "B-Tafel",
            "Dach",
            "Drehkreuz",
            "Einschaltkontakt",
            "Fahrsperre",
            "Felswand",
            "Fernsprecher",
            "Fundament",
            "Gasbehlter",
            "Gebude",
            "Gelnder",
            "Gleis Nr Tafel",
            "Gleisabstand",
            "Gleisbremse",
            "Gleiperre",
            "Hemmschuhhalter",
            "Hydrant",
            "Kabel",
            "Kabelkanal",
            "Kamera",
            "Kante ohne Engstelle",
            "Kantenstein",
            "Kasten",
            "km Stein",
            "km Tafel",
            "Krananlage",
            "Ladema",
            "Lampe",
            "Lautsprecher",
            "Leitplanke",
            "Lichtmast",
            "LZB-Tafel",
            "Mast",
            "Mauer",
            "Pfeiler",
            "Pfosten",
            "Prellbock",
            "Rampe",
            "Rohr",
            "Rufsule",
            "Schacht",
            "Schallschutzwand",
            "Schalter",
            "Schalthaus",
            "Schaltschrank",
            "Schienenfestpunkt",
            "Schild",
            "Schlauchhalter",
            "Schotterfang",
            "Schranke",
            "Schuppen",
            "Schutzschiene",
            "Seilzuggewicht",
            "Seilzughalterung",
            "Seilzugkasten",
            "Sensor",
            "Signal",
            "Signalbrcke",
            "Sockel",
            "Solarkollektor",
            "Sonstige",
            "Spiegel",
            "Streugutbehlter",
            "Stromschiene",
            "Sttzmauer",
            "Tankanlage",
            "Tor",
            "Trennkasten",
            "Treppe",
            "TU",
            "Uhr",
            "Umstellgewicht",
            "Vorheizanlage",
            "Waerkran",
            "Widerlager",
            "Wn-Antrieb",
            "Wn-Schild",
            "Wn-Signal",
            "Zaun",
            "Zuganzeiger"
        };

        /// <summary>
        /// Returns the index of str in DisplayValues, else its index in AsciiValues, else the index
        /// of the DisplayValues entry whose ToAscii form equals str, else -1.
        /// Matching is exact and case-sensitive, so "brücke" or a name with extra spaces gives -1.
        /// A null str matches no element in either array and also yields -1.
        /// </summary>
        public static int Find(string str)
        {
            // The proper spelling is tried first. For names with only ASCII letters, both arrays
            // hold the same string at the same position, so either lookup gives the same index,
            // e.g. "Mast" → 47.
            var result = Array.IndexOf(StrGegenst.DisplayValues, str);
            if (result >= 0)
                return result;

            // Fallback for simplified input such as "B-Tafel", which is found only in this array,
            // at index 15.
            result = Array.IndexOf(StrGegenst.AsciiValues, str);
            if (result < 0)
                result = Array.FindIndex(StrGegenst.DisplayValues, d => ToAscii(d) == str);
            return (result >= 0)
                ? result
                : -1;
        }

        /// <summary>
        /// Null becomes an empty string. Otherwise every character with a code above 0x7F is
        /// removed and the rest are kept in order, e.g. "BÜ-Tafel" → "B-Tafel" and "Gebäude" →
        /// "Gebude", and Find locates both in AsciiValues. Nothing is transliterated, so "Ü" never
        /// becomes "U" or "Ue".
        /// </summary>
        public static string ToAscii(string str)
            => str == null
                ? string.Empty
                : new string(str.Where(c => (int)c <= 0x7f).ToArray());
    }
}
