/*
 * Writes a track Station as a 13-character km text. The Station property is the input: each
 * assignment recomputes the string stored in the inherited Value.
 */
using System.Globalization;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage.Internal;
using Brimeto.Rw.Core.Units;

namespace ValraVan.LiraExport.Records
{
    public class LiraKmRecord : LiraRecord<string>
    {
        /// <summary>
        /// Passed to GetModulo100Parts to round the station in meters to three digits (millimetres) before it is
        /// split.
        /// </summary>
        public static readonly UnitDisplayStyle RoundingStyle = new UnitDisplayStyle(Unit.Meter, 3);
        private Station _station;

        public LiraKmRecord(string name, int from, int to) : this(name, from, to, false)
        {
        }

        public LiraKmRecord(string name, int from, int to, bool allowEmpty)
            : base(name, from, to, allowEmpty, true, ' ')
        {
        }

        /// <summary>
        /// Assigning the inherited Value directly changes the written text but leaves this Station
        /// unchanged.
        /// </summary>
        public Station Station
        {
            get { return _station; }
            set
            {
                _station = value;
                UpdateStringValue();
            }
        }

        private void UpdateStringValue()
        {
            decimal km, m;
            StationDe.GetModulo100Parts(_station, RoundingStyle, out km, out m);

            // .NET: Format(100200999.100) = "100200999.0999999996", but we want "100200999.10" :(
            var rawValue = 100000000M +
                           100000M*km +
                           m;
            // The invariant culture with F3 gives "101200345.678", which fills columns 54 to 66
            // exactly.
            Value = rawValue.ToString("F3", CultureInfo.InvariantCulture);
        }
    }
}
