/*
 * Holds the header record of an export: over forty fixed-column fields, each a LiraRecord with a
 * name and an inclusive column range, exposed as typed properties. LueExport sets the point and
 * connection counts and reads DB_NR and CADIS_NR to stamp every other record. EnumerateRecords
 * hands the fields to the base class in column order, and together they fill columns 1 to 416 with
 * no gap.
 */
using System;
using System.Collections.Generic;
using Brimeto.Rw.Core.Track;
using ValraVan.Core.FixedLengthRecords;
using ValraVan.LiraExport.Enums;
using ValraVan.LiraExport.Records;

// ReSharper disable InconsistentNaming

namespace ValraVan.LiraExport.RecordTypes
{
    public class Rt1003 : LiraRecordType
    {
        /// <summary>
        /// The fields are declared in alphabetical order, not column order. Only the ranges in
        /// their constructors and the order in EnumerateRecords decide the layout. A range such as
        /// 20 to 23 is four columns wide, so ANZ_PKTE has room for at most 9999 points.
        /// </summary>
        private readonly LiraRecord<int> _anzPkte = new LiraRecord<int>("ANZ_PKTE", 20, 23);
        /// <summary>
        /// Also four columns, so at most 9999 connections fit.
        /// </summary>
        private readonly LiraRecord<int> _anzVerb = new LiraRecord<int>("ANZ_VERB", 24, 27);
        private readonly LiraRecord<string> _auftrag = new LiraRecord<string>("AUFTRAG", 292, 299, true, false);
        private readonly LiraRecord<string> _bearbAkt = new LiraRecord<string>("BEARB_AKT", 284, 291, false, false);
        private readonly LiraRecord<string> _bearbErst = new LiraRecord<string>("BEARB_ERST", 276, 283, false, false);
        /// <summary>
        /// Ten columns, 8 to 17, are enough for any non-negative int. This value is copied to all
        /// other records as their LFD_PROF or LFD_NR.
        /// </summary>
        private readonly LiraRecord<int> _cadisNr = new LiraRecord<int>("CADIS_NR", 8, 17);
        /// <summary>
        /// Three columns hold the int behind the DbNr enum.
        /// </summary>
        private readonly LiraRecord<int> _dbNr = new LiraRecord<int>("DB_NR", 5, 7);
        /// <summary>
        /// Each LiraDateRecord field here takes eight columns.
        /// </summary>
        private readonly LiraDateRecord _datumAkt = new LiraDateRecord("DATUM_AKT", 268, 275);
        private readonly LiraDateRecord _datumErst = new LiraDateRecord("DATUM_ERST", 260, 267);
        private readonly LiraRecord<string> _fDraht = new LiraRecord<string>("FDRAHT", 255, 259, true);
        /// <summary>
        /// Two columns, 328 to 329, hold the GisStatus enum value.
        /// </summary>
        private readonly LiraRecord<int> _gisStatus = new LiraRecord<int>("GIS_STATUS", 328, 329);
        private readonly LiraRecord<string> _gleisCargo = new LiraRecord<string>("GLEIS_CARGO", 356, 380, true);
        private readonly LiraRecord<string> _gleisNr = new LiraRecord<string>("GLEIS_NR", 170, 173, true);
        /// <summary>
        /// A single column, 169, so only one-digit Guete values fit.
        /// </summary>
        private readonly LiraRecord<int> _guete = new LiraRecord<int>("GUETE", 169, 169, true);
        private readonly LiraDateRecord _knaDatum = new LiraDateRecord("KNA_DATUM", 330, 337, true);
        /// <summary>
        /// KNA_BESCHR and KNE_BESCHR are the widest fields, forty columns each: 61 to 100 and 116
        /// to 155.
        /// </summary>
        private readonly LiraRecord<string> _knaBeschr = new LiraRecord<string>("KNA_BESCHR", 61, 100, true);
        private readonly LiraRecord<string> _knaDstNr = new LiraRecord<string>("KNA_DST_NR", 46, 55);
        private readonly LiraRecord<string> _knaKuerzel = new LiraRecord<string>("KNA_KUERZEL", 346, 350, true);
        private readonly LiraRecord<string> _knaObjBz = new LiraRecord<string>("KNA_OBJ_BZ", 56, 60);
        private readonly LiraFloatRecord _knEntfern = new LiraFloatRecord("KN_ENTFERN", 156, 168, 3);
        private readonly LiraDateRecord _kneDatum = new LiraDateRecord("KNE_DATUM", 338, 345);
        private readonly LiraRecord<string> _kneBeschr = new LiraRecord<string>("KNE_BESCHR", 116, 155, true);
        private readonly LiraRecord<string> _kneDstNr = new LiraRecord<string>("KNE_DST_NR", 101, 110);
        private readonly LiraRecord<string> _kneKuerzel = new LiraRecord<string>("KNE_KUERZEL", 351, 355, true);
        private readonly LiraRecord<string> _kneObjBz = new LiraRecord<string>("KNE_OBJ_BZ", 111, 115);
        /// <summary>
        /// KM spans thirteen columns, 33 to 45. It is read and written through its Station property
        /// rather than Value.
        /// </summary>
        private readonly LiraKmRecord _km = new LiraKmRecord("KM", 33, 45);
        private readonly LiraRecord<string> _lSys = new LiraRecord<string>("LSYS", 252, 254, true);
        private readonly LiraRecord<string> _nlAst = new LiraRecord<string>("NL_AST", 228, 247, true, false);
        private readonly LiraRecord<string> _programm = new LiraRecord<string>("PROGRAMM", 300, 307, false, false);
        /// <summary>
        /// A single column, 32, holds the RichtKennzeichen value.
        /// </summary>
        private readonly LiraRecord<int> _richtKz = new LiraRecord<int>("RICHT_KZ", 32, 32);
        private readonly LiraRecord<int> _saErw = new LiraRecord<int>("SA_ERW", 18, 19);
        private readonly LiraRecord<string> _strBereich = new LiraRecord<string>("STR_BEREICH", 174, 193, true, false);
        private readonly LiraRecord<string> _strGegenst = new LiraRecord<string>("STR_GEGENST", 194, 213, true, false);
        private readonly LiraRecord<string> _strLuePr = new LiraRecord<string>("STR_LUE_PR", 224, 227, true, false);
        private readonly LiraRecord<string> _strLue = new LiraRecord<string>("STR_LUE", 214, 223, true, false);
        private readonly LiraRecord<string> _strecke = new LiraRecord<string>("STRECKE", 28, 31);
        private readonly LiraRecord<int> _spurweite = new LiraRecord<int>("SPURWEITE", 413, 416, true);
        private readonly LiraRecord<string> _text = new LiraRecord<string>("TEXT", 308, 327, true, false);
        private readonly LiraRecord<int> _ueberhoeh = new LiraRecord<int>("UEBERHOEH", 248, 251);
        private readonly LiraFloatRecord _wirkrtg = new LiraFloatRecord("WIRKRTG", 405, 412, 4, true);
        private readonly LiraFloatRecord _x = new LiraFloatRecord("X", 393, 404, 3, true);
        private readonly LiraFloatRecord _y = new LiraFloatRecord("Y", 381, 392, 3, true);

        /// <summary>
        /// Record type 10 and version 3 match the digits in the class name. DbNr starts at None and
        /// CadisNr at 0. LueExport copies both into every other record, so the caller must set the
        /// real values before exporting.
        /// </summary>
        public Rt1003() : base(10, 3)
        {
            DbNr = DbNr.None;
            CadisNr = 0;
            SaErw = 26;
            // Eight characters, exactly filling columns 300 to 307.
            Programm = "GedoScan";
            Text = "Sample Track Systems"; // TEXT holds 20 characters (columns 308 to 327)
            GisStatus = GisStatus.GisUngenau;
        }

        /// <summary>
        /// Enum properties store the int in the field and cast it back on read, so an int with no
        /// matching enum member passes through unchanged.
        /// </summary>
        public DbNr DbNr
        {
            get => (DbNr) _dbNr.Value;
            set => _dbNr.Value = (int) value;
        }

        public int CadisNr
        {
            get => _cadisNr.Value;
            set => _cadisNr.Value = value;
        }

        public int SaErw
        {
            get => _saErw.Value;
            set => _saErw.Value = value;
        }

        /// <summary>
        /// SetExportPolyLines overwrites this with the number of stored vertices, so a value set by
        /// hand lasts only until its next call.
        /// </summary>
        public int AnzPkte
        {
            get => _anzPkte.Value;
            set => _anzPkte.Value = value;
        }

        /// <summary>
        /// SetExportPolyLines overwrites this with the number of stored connections.
        /// </summary>
        public int AnzVerb
        {
            get => _anzVerb.Value;
            set => _anzVerb.Value = value;
        }

        public string Strecke
        {
            get => _strecke.Value;
            set => _strecke.Value = value;
        }

        public RichtKennzeichen RichtKz
        {
            get => (RichtKennzeichen) _richtKz.Value;
            set => _richtKz.Value = (int) value;
        }

        /// <summary>
        /// Goes through the Station of the km field, not a plain value, unlike the other
        /// properties.
        /// </summary>
        public Station Km
        {
            get => _km.Station;
            set => _km.Station = value;
        }

        public string KnaDstNr
        {
            get => _knaDstNr.Value;
            set => _knaDstNr.Value = value;
        }

        public string KnaObjBz
        {
            get => _knaObjBz.Value;
            set => _knaObjBz.Value = value;
        }

        public string KnaBeschr
        {
            get => _knaBeschr.Value;
            set => _knaBeschr.Value = value;
        }

        public string KneDstNr
        {
            get => _kneDstNr.Value;
            set => _kneDstNr.Value = value;
        }

        public string KneObjBz
        {
            get => _kneObjBz.Value;
            set => _kneObjBz.Value = value;
        }

        public string KneBeschr
        {
            get => _kneBeschr.Value;
            set => _kneBeschr.Value = value;
        }

        public double KnEntfern
        {
            get => _knEntfern.Value;
            set => _knEntfern.Value = value;
        }

        public Guete Guete
        {
            get => (Guete) _guete.Value;
            set => _guete.Value = (int) value;
        }

        public string GleisNr
        {
            get => _gleisNr.Value;
            set => _gleisNr.Value = value;
        }

        public string StrBereich
        {
            get => _strBereich.Value;
            set => _strBereich.Value = value;
        }

        public string StrGegenst
        {
            get => _strGegenst.Value;
            set => _strGegenst.Value = value;
        }

        public string StrLue
        {
            get => _strLue.Value;
            set => _strLue.Value = value;
        }

        public string StrLuePr
        {
            get => _strLuePr.Value;
            set => _strLuePr.Value = value;
        }

        public string NlAst
        {
            get => _nlAst.Value;
            set => _nlAst.Value = value;
        }

        public int Ueberhoeh
        {
            get => _ueberhoeh.Value;
            set => _ueberhoeh.Value = value;
        }

        public string LSys
        {
            get => _lSys.Value;
            set => _lSys.Value = value;
        }

        public string FDraht
        {
            get => _fDraht.Value;
            set => _fDraht.Value = value;
        }

        public DateTime DatumErst
        {
            get => _datumErst.Value;
            set => _datumErst.Value = value;
        }

        public DateTime DatumAkt
        {
            get => _datumAkt.Value;
            set => _datumAkt.Value = value;
        }

        public string BearbErst
        {
            get => _bearbErst.Value;
            set => _bearbErst.Value = value;
        }

        public string BearbAkt
        {
            get => _bearbAkt.Value;
            set => _bearbAkt.Value = value;
        }

        public string Auftrag
        {
            get => _auftrag.Value;
            set => _auftrag.Value = value;
        }

        public string Programm
        {
            get => _programm.Value;
            set => _programm.Value = value;
        }

        public string Text
        {
            get => _text.Value;
            set => _text.Value = value;
        }

        public GisStatus GisStatus
        {
            get => (GisStatus) _gisStatus.Value;
            set => _gisStatus.Value = (int) value;
        }

        public DateTime KnaDatum
        {
            get => _knaDatum.Value;
            set => _knaDatum.Value = value;
        }

        public DateTime KneDatum
        {
            get => _kneDatum.Value;
            set => _kneDatum.Value = value;
        }

        public string KnaKuerzel
        {
            get => _knaKuerzel.Value;
            set => _knaKuerzel.Value = value;
        }

        public string KneKuerzel
        {
            get => _kneKuerzel.Value;
            set => _kneKuerzel.Value = value;
        }

        public string GleisCargo
        {
            get => _gleisCargo.Value;
            set => _gleisCargo.Value = value;
        }

        public double Y
        {
            get => _y.Value;
            set => _y.Value = value;
        }

        public double X
        {
            get => _x.Value;
            set => _x.Value = value;
        }

        public double Wirktrg
        {
            get => _wirkrtg.Value;
            set => _wirkrtg.Value = value;
        }

        public int Spurweite
        {
            get => _spurweite.Value;
            set => _spurweite.Value = value;
        }

        /// <summary>
        /// Yields the fields in ascending column order, each range starting right after the
        /// previous one ends: 1–2, 3–4, 5–7, 8–17, 18–19, and so on up to 413–416. A new field must
        /// be placed where its range fits, so that the sequence stays gapless and ascending.
        /// </summary>
        protected override IEnumerable<Record> EnumerateRecords()
        {
            yield return Type;
            yield return Version;
            yield return _dbNr;
            yield return _cadisNr;
            yield return _saErw;
            yield return _anzPkte;
            yield return _anzVerb;
            yield return _strecke;
            yield return _richtKz;
            yield return _km;
            yield return _knaDstNr;
            yield return _knaObjBz;
            yield return _knaBeschr;
            yield return _kneDstNr;
            yield return _kneObjBz;
            yield return _kneBeschr;
            yield return _knEntfern;
            yield return _guete;
            yield return _gleisNr;
            yield return _strBereich;
            yield return _strGegenst;
            yield return _strLue;
            yield return _strLuePr;
            yield return _nlAst;
            yield return _ueberhoeh;
            yield return _lSys;
            yield return _fDraht;
            yield return _datumErst;
            yield return _datumAkt;
            yield return _bearbErst;
            yield return _bearbAkt;
            yield return _auftrag;
            yield return _programm;
            yield return _text;
            yield return _gisStatus;
            yield return _knaDatum;
            yield return _kneDatum;
            yield return _knaKuerzel;
            yield return _kneKuerzel;
            yield return _gleisCargo;
            yield return _y;
            yield return _x;
            yield return _wirkrtg;
            yield return _spurweite;
        }
    }
}
