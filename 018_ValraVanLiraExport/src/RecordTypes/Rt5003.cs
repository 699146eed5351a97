/*
 * Holds one line record that joins a start point A_PKT to an end point E_PKT, with a one-digit
 * flag for each end and a one-digit line kind. Bool and enum properties are stored as integers in
 * their single columns. EnumerateRecords yields the fields in column order after the base type and
 * version fields.
 */
using System;
using System.Collections.Generic;
using ValraVan.Core.FixedLengthRecords;
using ValraVan.LiraExport.Enums;
using ValraVan.LiraExport.Records;

namespace ValraVan.LiraExport.RecordTypes
{
    public class Rt5003 : LiraRecordType
    {
        private readonly LiraRecord<int> _dbNr = new LiraRecord<int>("DB_NR", 5, 7);
        private readonly LiraRecord<int> _lfdProf = new LiraRecord<int>("LFD_PROF", 8, 17);
        private readonly LiraRecord<int> _lfdNr = new LiraRecord<int>("LFD_NR", 18, 21);
        /// <summary>
        /// A_PKT and E_PKT each use four columns, so point numbers above 9999 do not fit.
        /// </summary>
        private readonly LiraRecord<int> _aPkt = new LiraRecord<int>("A_PKT", 22, 25);
        /// <summary>
        /// One column that holds 1 for true and 0 for false.
        /// </summary>
        private readonly LiraRecord<int> _aPktMass = new LiraRecord<int>("A_PKT_MASS", 26, 26);
        private readonly LiraRecord<int> _ePkt = new LiraRecord<int>("E_PKT", 27, 30);
        private readonly LiraRecord<int> _ePktMass = new LiraRecord<int>("E_PKT_MASS", 31, 31);
        /// <summary>
        /// One column that holds the integer value of LineType.
        /// </summary>
        private readonly LiraRecord<int> _pktVerb = new LiraRecord<int>("PKT_VERB", 32, 32);

        /// <summary>
        /// Rejects an lfdNr below 1 before any field is stored. Both MASS flags start as false and
        /// the line kind starts as Solid.
        /// </summary>
        public Rt5003(int lfdNr, int aPkt, int ePkt) : base(50, 3)
        {
            if (lfdNr < 1)
                throw new ArgumentException("LFD_NR must be >= 1, but argument is " + lfdNr, "lfdNr");

            DbNr = DbNr.None;
            LfdProf = 0;
            LfdNr = lfdNr;
            APkt = aPkt;
            APktMass = false;
            EPkt = ePkt;
            EPktMass = false;
            PktVerb = LineType.Solid;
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

        public int APkt
        {
            get { return _aPkt.Value; }
            set { _aPkt.Value = value; }
        }

        public bool APktMass
        {
            // Only 1 reads as true. Any other digit reads as false.
            get { return _aPktMass.Value == 1; }
            set { _aPktMass.Value = value ? 1 : 0; }
        }

        public int EPkt
        {
            get { return _ePkt.Value; }
            set { _ePkt.Value = value; }
        }

        public bool EPktMass
        {
            get { return _ePktMass.Value == 1; }
            set { _ePktMass.Value = value ? 1 : 0; }
        }

        public LineType PktVerb
        {
            // A digit with no matching member is cast to LineType without any check.
            get { return (LineType)_pktVerb.Value; }
            set { _pktVerb.Value = (int)value; }
        }

        protected override IEnumerable<Record> EnumerateRecords()
        {
            yield return Type;
            yield return Version;
            yield return _dbNr;
            yield return _lfdProf;
            yield return _lfdNr;
            yield return _aPkt;
            yield return _aPktMass;
            yield return _ePkt;
            yield return _ePktMass;
            yield return _pktVerb;
        }
    }
}
