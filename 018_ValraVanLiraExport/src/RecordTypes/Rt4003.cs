/*
 * Holds one measured point record: its number, the Y and Z coordinates, an optional KM value and a
 * one-letter point kind. The constructor fills every field except KM. Art maps between the
 * PointType enum and the letter stored in ART, and the mapping works in both directions.
 * EnumerateRecords yields the fields in ascending column order after the base type and version
 * fields.
 */
using System;
using System.Collections.Generic;
using ValraVan.Core.FixedLengthRecords;
using ValraVan.LiraExport.Enums;
using ValraVan.LiraExport.Records;

namespace ValraVan.LiraExport.RecordTypes
{
    public class Rt4003 : LiraRecordType
    {
        private readonly LiraRecord<int> _dbNr = new LiraRecord<int>("DB_NR", 5, 7);
        private readonly LiraRecord<int> _lfdProf = new LiraRecord<int>("LFD_PROF", 8, 17);
        private readonly LiraRecord<int> _lfdNr = new LiraRecord<int>("LFD_NR", 18, 21);
        /// <summary>
        /// Eight columns with three decimals, so a value such as -1.2345 is written as "-1.235" and
        /// padded on the left.
        /// </summary>
        private readonly LiraFloatRecord _y = new LiraFloatRecord("Y", 22, 29, 3);
        private readonly LiraFloatRecord _z = new LiraFloatRecord("Z", 30, 37, 3);
        /// <summary>
        /// The only numeric field here that allows an empty value. The constructor never sets it.
        /// </summary>
        private readonly LiraFloatRecord _km = new LiraFloatRecord("KM", 38, 50, 3, true);
        /// <summary>
        /// One column that holds the letter for Art, and it may be empty.
        /// </summary>
        private readonly LiraRecord<string> _art = new LiraRecord<string>("ART", 51, 51, true);

        /// <summary>
        /// Rejects an lfdNr below 1 before any field is stored. Art starts as Digital, so the ART
        /// column always holds a letter that the getter can read.
        /// </summary>
        public Rt4003(int lfdNr, double y, double z) : base(40, 3)
        {
            if (lfdNr < 1)
                throw new ArgumentException("LFD_NR must be >= 1, but argument is " + lfdNr, "lfdNr");

            DbNr = DbNr.None;
            LfdProf = 0;
            LfdNr = lfdNr;
            Y = y;
            Z = z;
            Art = PointType.Digital;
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

        public double Y
        {
            get { return _y.Value; }
            set { _y.Value = value; }
        }

        public double Z
        {
            get { return _z.Value; }
            set { _z.Value = value; }
        }

        public double Km
        {
            get { return _km.Value; }
            set { _km.Value = value; }
        }

        public PointType Art
        {
            get
            {
                // Only the four letters written by the setter are accepted. Any other content,
                // including an empty field, raises an exception.
                switch (_art.Value)
                {
                    case "D":
                        return PointType.Digital;
                    case "M":
                        return PointType.Manual;
                    case "R":
                        return PointType.Computed;
                    case "S":
                        return PointType.PelimSymbolPoint;
                    default:
                        throw new InvalidOperationException("SA4003: unknown point type symbol: " +_art.Value);
                }
            }
            set
            {
                // Only the four enum members have a letter. Any other value, for example an
                // undefined integer cast to PointType, raises an exception and leaves ART
                // unchanged.
                switch (value)
                {
                    case PointType.Digital:
                        _art.Value = "D";
                        break;
                    case PointType.Manual:
                        _art.Value = "M";
                        break;
                    case PointType.Computed:
                        _art.Value = "R";
                        break;
                    case PointType.PelimSymbolPoint:
                        _art.Value = "S";
                        break;
                    default:
                        throw new InvalidOperationException("SA4003: unknown enum value: " + value);
                }
            }
        }

        protected override IEnumerable<Record> EnumerateRecords()
        {
            yield return Type;
            yield return Version;
            yield return _dbNr;
            yield return _lfdProf;
            yield return _lfdNr;
            yield return _y;
            yield return _z;
            yield return _km;
            yield return _art;
        }
    }
}
