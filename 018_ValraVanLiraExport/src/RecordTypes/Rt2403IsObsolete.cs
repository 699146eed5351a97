/*
 * Describes an older extended-header record, type 24 version 3, marked obsolete in favour of
 * Rt2603, which LueExport uses instead. After the shared type and version columns, six fields fill
 * columns 5 to 64: a database number, two running numbers, a measuring date, a method text and a
 * file name for the hybrid image.
 */
using System;
using System.Collections.Generic;
using ValraVan.Core.FixedLengthRecords;
using ValraVan.LiraExport.Enums;
using ValraVan.LiraExport.Records;

// ReSharper disable InconsistentNaming

namespace ValraVan.LiraExport.RecordTypes
{
    [Obsolete("replaced by Rt2603")]
    public class Rt2403IsObsolete : LiraRecordType
    {
        /// <summary>
        /// The columns run 5–7, 8–17, 18–21, 22–29, 30–53 and 54–64 with no gap. EnumerateRecords
        /// yields the fields in the same order.
        /// </summary>
        private readonly LiraRecord<int> _dbNr = new LiraRecord<int>("DB_NR", 5, 7);
        private readonly LiraRecord<int> _lfdProf = new LiraRecord<int>("LFD_PROF", 8, 17);
        private readonly LiraRecord<int> _lfdNr = new LiraRecord<int>("LFD_NR", 18, 21);
        private readonly LiraDateRecord _messDatum = new LiraDateRecord("MESS_DATUM", 22, 29);
        private readonly LiraRecord<string> _verfahren = new LiraRecord<string>("VERFAHREN", 30, 53, false, false);
        private readonly LiraFileNameRecord _hybridBild = new LiraFileNameRecord("HYBRID_BILD", 54, 64);

        /// <summary>
        /// The constructor carries the same obsolete mark, so every construction points callers to
        /// Rt2603.
        /// </summary>
        [Obsolete("replaced by Rt2603")]
        public Rt2403IsObsolete() : base(24, 3)
        {
            DbNr = DbNr.None;
            LfdProf = 0;
            LfdNr = 0;
            // The default text has fifteen characters in the 24-column field at columns 30 to 53.
            Verfahren = "3-D Multisensor";
        }

        public DbNr DbNr
        {
            get => (DbNr) _dbNr.Value;
            set => _dbNr.Value = (int) value;
        }

        public int LfdProf
        {
            get => _lfdProf.Value;
            set => _lfdProf.Value = value;
        }

        public int LfdNr
        {
            get => _lfdNr.Value;
            set => _lfdNr.Value = value;
        }

        public DateTime MessDatum
        {
            get => _messDatum.Value;
            set => _messDatum.Value = value;
        }

        public string Verfahren
        {
            get => _verfahren.Value;
            set => _verfahren.Value = value;
        }

        /// <summary>
        /// Stored through LiraFileNameRecord in eleven columns, 54 to 64.
        /// </summary>
        public string HybridBild
        {
            get => _hybridBild.Value;
            set => _hybridBild.Value = value;
        }

        protected override IEnumerable<Record> EnumerateRecords()
        {
            yield return Type;
            yield return Version;
            yield return _dbNr;
            yield return _lfdProf;
            yield return _lfdNr;
            yield return _messDatum;
            yield return _verfahren;
            yield return _hybridBild;
        }
    }
}
