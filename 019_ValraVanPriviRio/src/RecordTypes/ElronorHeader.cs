/*
 * One header line of a data set, built from eight fixed-position fields whose column ranges are
 * set here. The public properties read and write each field's typed value, and setting a value
 * also renders its text through the field.
 */
using System;
using System.Collections.Generic;
using ValraVan.PriviRio.Records;
using ValraVan.Core.FixedLengthRecords;
using Brimeto.Rw.Core.Units;

namespace ValraVan.PriviRio.RecordTypes
{
	public class ElronorHeader : ElronorRecordType
	{
		/// <summary>
		/// Integer fields are zero-padded to their width; for example, 2 in a three-column field
		/// gives 002.
		/// </summary>
		private readonly ElronorPaddedIntegerRecord _trackSectionId = new ElronorPaddedIntegerRecord("TrackSectionID", 1, 3);
		private readonly ElronorPaddedIntegerRecord _section = new ElronorPaddedIntegerRecord("Section", 5, 7);
		private readonly ElronorPaddedIntegerRecord _trackNumber = new ElronorPaddedIntegerRecord("TrackNumber", 9, 11);
		/// <summary>
		/// Chainage is written in Unit.Km with 3 decimals, after multiplying by that unit's
		/// conversion factor.
		/// </summary>
		private readonly ElronorFloatRecord _chainage = new ElronorFloatRecord("Chainage", 13, 19, 3, Unit.Km);
		/// <summary>
		/// Issuer may not be empty and uses the constructor that does not pad on the left.
		/// </summary>
		private readonly ElronorRecord<string> _issuer = new ElronorRecord<string>("Issuer", 21, 25, allowEmpty:false);
		private readonly ElronorDateRecord _date = new ElronorDateRecord("Date", 27, 36);
		/// <summary>
		/// The value is written as given; Elronor.Codes lists the codes 1 to 9.
		/// </summary>
		private readonly ElronorPaddedIntegerRecord _code = new ElronorPaddedIntegerRecord("Code", 38, 40);
		/// <summary>
		/// Comment is the only field allowed to be empty and spans columns 42 to 297.
		/// </summary>
		private readonly ElronorRecord<string> _comment = new ElronorRecord<string>("Comment", 42, 297, true, false);

		/// <summary>
		/// Serial numerisk id for banestrækningen det givne spor indgår på. 
		/// Kun meningsfuld at angive i forbindelse med nye banestrækninger, 
		/// hvor den ikke i forvejen er defineret i banedatabasen. Ellers ikke relevant.
		/// </summary>
		public int TrackSectionId { get { return _trackSectionId.Value; } set { _trackSectionId.Value = value; } }
		/// <summary>
		/// Strækningsnummeret for det indmålte spor. 
		/// (Den unikke identifikation af en given banestrækning er sammensat i TrackSectionID+Sektion+Spor).
		/// </summary>
		public int Section { get { return _section.Value; } set { _section.Value = value; } }
		/// <summary>
		/// Sporet som strækningskilometreringen og offset-målingerne 
		/// er foretaget på udtrykt ved det givne sporid på banen. 
		/// For enkelt- og dobbeltsporede baner er sporidet som regel det samme som sporets spornr, 
		/// dvs. for enkeltsporede baner er dette 1 og for dobbeltsporede baner er dette 1 eller 2.
		/// </summary>
		public int TrackNumber { get { return _trackNumber.Value; } set { _trackNumber.Value = value; } }
		/// <summary>
		/// Kilometreringsangivelse, i km med 3 decimaler
		/// </summary>
		public double Chainage { get { return _chainage.Value; } set { _chainage.Value = value; } }
		/// <summary>
		/// Initialerne på personen der er registreringsansvarlig
		/// </summary>
		public string Issuer { get { return _issuer.Value; } set { _issuer.Value = value; } }
		/// <summary>
		/// Målingsdatoen der er foretaget ved indmålingen
		/// </summary>
		public DateTime Date { get { return _date.Value; } set { _date.Value = value; } }
		/// <summary>
		/// Den kode der er den mest konkrete beskrivelse af genstanden, 
		/// som udtryk for hvilken art genstanden er af (se tabel i bilag)
		/// </summary>
		public int Code { get { return _code.Value; } set { _code.Value = value; } }
		/// <summary>
		/// Free text for the wide last field of the header line.
		/// </summary>
		public string Comment { get { return _comment.Value; } set { _comment.Value = value; } }

		/// <summary>
		/// Yields the fields in column order, and the line is assembled from this sequence, so a
		/// new field must be added here as well as declared.
		/// </summary>
		protected override IEnumerable<Record> EnumerateRecords()
		{
			yield return _trackSectionId;
			yield return _section;
			yield return _trackNumber;
			yield return _chainage;
			yield return _issuer;
			yield return _date;
			yield return _code;
			yield return _comment;
		}
	}
}
