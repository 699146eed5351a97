/*
 * Holds one record carrying a piece of the mini-track text, which MiniTrackFactory builds, in the
 * wide TRASSE field. It uses the same column layout as the other record types up to LFD_NR,
 * followed by that single text field.
 */
using System;
using System.Collections.Generic;
using ValraVan.Core.FixedLengthRecords;
using ValraVan.LiraExport.Enums;
using ValraVan.LiraExport.Records;

namespace ValraVan.LiraExport.RecordTypes
{
    public class Rt3003 : LiraRecordType
    {
        /// <summary>
        /// Builds a throwaway instance only to read the width of TRASSE (columns 22 to 271), which
        /// is the most mini-track text one record can hold.
        /// </summary>
        public static int MiniTrackStringLength
        {
            get { return new Rt3003()._trasse.Width; }
        }

        private readonly LiraRecord<int> _dbNr = new LiraRecord<int>("DB_NR", 5, 7);
        private readonly LiraRecord<int> _lfdProf = new LiraRecord<int>("LFD_PROF", 8, 17);
        private readonly LiraRecord<int> _lfdNr = new LiraRecord<int>("LFD_NR", 18, 21);
        /// <summary>
        /// Passes padLeft false and does not allow an empty value, so a Trasse value must be
        /// assigned before output.
        /// </summary>
        private readonly LiraRecord<string> _trasse = new LiraRecord<string>("TRASSE", 22, 271, false, false);

        /// <summary>
        /// Leaves LfdNr and Trasse unset; the two-argument constructor fills them.
        /// </summary>
        public Rt3003() : base(30, 3)
        {
            DbNr = DbNr.None;
            LfdProf = 0;
        }

        /// <summary>
        /// Rejects an lfdNr below 1 before any field is stored.
        /// </summary>
        public Rt3003(int lfdNr, string miniTrack) : this()
        {
            if (lfdNr < 1)
                throw new ArgumentException("LFD_NR must be >= 1, but argument is " + lfdNr, "lfdNr");
            LfdNr = lfdNr;
            Trasse = miniTrack;
        }

        public DbNr DbNr
        {
            get { return (DbNr)_dbNr.Value; }
            set { _dbNr.Value = (int)value; }
        }

        public int LfdProf
        {
            get { return _lfdProf.Value; }
            set { _lfdProf.Value = value; }
        }

        public int LfdNr
        {
            get { return _lfdNr.Value; }
            set { _lfdNr.Value = value; }
        }

        public string Trasse
        {
            get { return _trasse.Value; }
            set { _trasse.Value = value; }
        }

        protected override IEnumerable<Record> EnumerateRecords()
        {
            yield return Type;
            yield return Version;
            yield return _dbNr;
            yield return _lfdProf;
            yield return _lfdNr;
            yield return _trasse;
        }
    }
}
