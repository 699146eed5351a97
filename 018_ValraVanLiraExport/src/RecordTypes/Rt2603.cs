/*
 * Holds one profile header record as a set of fixed column fields and writes them in column order.
 * Each typed property converts its value through its field object, which keeps the text for that
 * column range. EnumerateRecords yields the type and version fields from the base class first,
 * then the fields of this class in ascending column order.
 */
using System;
using System.Collections.Generic;
using ValraVan.Core.FixedLengthRecords;
using ValraVan.LiraExport.Enums;
using ValraVan.LiraExport.Records;
using Brimeto.Rw.Core.Track;

namespace ValraVan.LiraExport.RecordTypes
{
    public class Rt2603 : LiraRecordType
    {
        private readonly LiraRecord<int> _dbNr = new LiraRecord<int>("DB_NR", 5, 7);
        private readonly LiraRecord<int> _lfdProf = new LiraRecord<int>("LFD_PROF", 8, 17);
        private readonly LiraRecord<int> _lfdNr = new LiraRecord<int>("LFD_NR", 18, 21);
        /// <summary>
        /// Columns 22 to 29 give exactly eight characters, the width LiraDateRecord checks against
        /// its ddMMyyyy format in its constructor.
        /// </summary>
        private readonly LiraDateRecord _messDatum = new LiraDateRecord("MESS_DATUM", 22, 29);
        /// <summary>
        /// Passes padLeft false, unlike most fields here, and does not allow an empty value.
        /// </summary>
        private readonly LiraRecord<string> _verfahren = new LiraRecord<string>("VERFAHREN", 30, 53, false, false);
        private readonly LiraKmRecord _kmBis = new LiraKmRecord("KM_Bis", 54, 66);
        private readonly LiraFloatRecord _knEntfBis = new LiraFloatRecord("KN_ENTF_BIS", 67, 79, 3);
        /// <summary>
        /// Columns 80 to 90 give eleven characters, and they hold the name after LiraFileNameRecord
        /// has dropped the dot and uppercased the three-letter extension.
        /// </summary>
        private readonly LiraFileNameRecord _hybridBild = new LiraFileNameRecord("HYBRID_BILD", 80, 90);

        /// <summary>
        /// 26 and 3 go to the base class, which supplies the Type and Version fields. MessDatum,
        /// KmBis, KnEntfBis and HybridBild get no starting value here.
        /// </summary>
        public Rt2603() : base(26, 3)
        {
            DbNr = DbNr.None;
            LfdProf = 0;
            LfdNr = 0;
            Verfahren = "3-D Multisensor";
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

        public DateTime MessDatum
        {
            get { return _messDatum.Value; }
            set { _messDatum.Value = value; }
        }

        public string Verfahren
        {
            get { return _verfahren.Value; }
            set { _verfahren.Value = value; }
        }

        public Station KmBis
        {
            get { return _kmBis.Station; }
            set { _kmBis.Station = value; }
        }

        public double KnEntfBis
        {
            get { return _knEntfBis.Value; }
            set { _knEntfBis.Value = value; }
        }

        public string HybridBild
        {
            get { return _hybridBild.Value; }
            set { _hybridBild.Value = value; }
        }

        /// <summary>
        /// Adding a field means yielding it here at the place that matches its column range.
        /// </summary>
        protected override IEnumerable<Record> EnumerateRecords()
        {
            yield return Type;
            yield return Version;
            yield return _dbNr;
            yield return _lfdProf;
            yield return _lfdNr;
            yield return _messDatum;
            yield return _verfahren;
            yield return _kmBis;
            yield return _knEntfBis;
            yield return _hybridBild;
        }
    }
}
