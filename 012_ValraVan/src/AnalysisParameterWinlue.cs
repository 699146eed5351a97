/*
 * Holds one named set of header values and file paths for a clearance report, and copies or
 * compares them. Clone rebuilds an instance from the field defaults and copies only the values
 * that pass its checks, so a copy can differ from its source. IsEqual compares the two objects
 * field by field.
 */
using System;
using ValraVan.Core.Fix64BitPaths;
using ValraVan.LiraExport;
using ValraVan.LiraExport.Enums;

namespace ValraVan
{
	[Serializable]
	public class AnalysisParameterWinlue
	{
		/// <summary>
		/// This is the lower bound for dates that Clone accepts as set; a date not later than it is
		/// replaced.
		/// </summary>
		[NonSerialized]
		private static readonly DateTime DateMin = new DateTime(1900, 1, 1);

		public string Name = "Standard";
		public string Description = "";
		public string FileHorAlign = "";
		public string FileVerAlign = "";
		public string FileCant = "";
		public string FileChainage = "";
		public bool VerticalAlignmentRefersToChainage = true;
		public bool CantRefersToChainage = false;
		public string FileClearance = "";
		public DbNr DbNr = DbNr.Lichtraum;
		public RichtKennzeichen Richtkz;
		public Guete Guete;
		public string StrBereich = "";
		public string StrGegenst = "Abspannseil";
		public string StrLue = "";
		public string StrLueProf = "";
		public string NlAst = "";
		public DateTime DatumErst = DateTime.Now;
		[Obsolete()]
		public DateTime DatumAkt = DateTime.Now;
		public DateTime MessDatum = DateTime.Now;
		public string BearbErst = "";
		public string BearbAkt = "";
		public string Auftrag = "";
		public string Strecke = "";
		public string KnaObjBz = "";
		public string KnaKuerzel = "";
		public string KneObjBz = "";
		public string KneKuerzel = "";
		public double KnEntfern;
		public string GleisNr = "";
		public string GleisCargo = "";
		public int Spurweite = 1435;
		public double KmKilometer;
		public double KmMeter;

		public AnalysisParameterWinlue()
		{

		}
		public AnalysisParameterWinlue(string name)
		{
			this.Name = name;
		}

		public AnalysisParameterWinlue Clone()
		{
			// The fresh instance starts with the field defaults. Each string below is copied only
			// when it is not null, so a null StrGegenst comes back as "Abspannseil" and other null
			// strings come back as empty.
			AnalysisParameterWinlue ret = new AnalysisParameterWinlue();

			if (Name != null)
			{
				ret.Name = Name;
			}
			if (Description != null)
			{
				ret.Description = Description;
			}
			if (FileHorAlign != null)
			{
				ret.FileHorAlign = FileHorAlign;
			}
			if (FileVerAlign != null)
			{
				ret.FileVerAlign = FileVerAlign;
			}
			if (FileCant != null)
			{
				ret.FileCant = FileCant;
			}
			if (FileChainage != null)
			{
				ret.FileChainage = FileChainage;
			}
			if (FileClearance != null)
			{
				// FileClearance alone goes through PathHelper.Ensure64BitPath instead of being
				// copied as is, so the clone's path may differ from the source's.
				ret.FileClearance = PathHelper.Ensure64BitPath(FileClearance);
			}
			if (StrBereich != null)
			{
				ret.StrBereich = StrBereich;
			}
			if (StrGegenst != null)
			{
				ret.StrGegenst = StrGegenst;
			}
			if (StrLue != null)
			{
				ret.StrLue = StrLue;
			}
			if (StrLueProf != null)
			{
				ret.StrLueProf = StrLueProf;
			}
			if (NlAst != null)
			{
				ret.NlAst = NlAst;
			}
			if (BearbErst != null)
			{
				ret.BearbErst = BearbErst;
			}
			if (BearbAkt != null)
			{
				ret.BearbAkt = BearbAkt;
			}
			if (Auftrag != null)
			{
				ret.Auftrag = Auftrag;
			}
			if (Strecke != null)
			{
				ret.Strecke = Strecke;
			}
			if (KnaKuerzel != null)
			{
				ret.KnaKuerzel = KnaKuerzel;
			}
			if (KnaObjBz != null)
			{
				ret.KnaObjBz = KnaObjBz;
			}
			if (KneKuerzel != null)
			{
				ret.KneKuerzel = KneKuerzel;
			}
			if (KneObjBz != null)
			{
				ret.KneObjBz = KneObjBz;
			}
			if (GleisNr != null)
			{
				ret.GleisNr = GleisNr;
			}
			if (GleisCargo != null)
			{
				ret.GleisCargo = GleisCargo;
			}

			// Enum values are copied only when they are defined. A value cast from an out-of-range
			// integer therefore gives DbNr.Lichtraum for DbNr, and the enum's default value for
			// Richtkz and Guete.
			if (Enum.IsDefined(typeof(DbNr), DbNr))
			{
				ret.DbNr = DbNr;
			}
			if (Enum.IsDefined(typeof(RichtKennzeichen), Richtkz))
			{
				ret.Richtkz = Richtkz;
			}
			if (Enum.IsDefined(typeof(Guete), Guete))
			{
				ret.Guete = Guete;
			}

			// A zero or negative value leaves the field default of 1435.
			if (Spurweite > 0)
			{
				ret.Spurweite = Spurweite;
			}

			// A date not after DateMin leaves DateTime.Now as of the moment of cloning.
			if (DatumErst > DateMin)
			{
				ret.DatumErst = DatumErst;
			}
			// MessDatum falls back to DatumAkt when only DatumAkt is set; for example, MessDatum
			// at DateTime.MinValue with a later DatumAkt takes DatumAkt. DatumAkt itself is never
			// copied, so the clone's DatumAkt is the clone time.
			if (MessDatum > DateMin)
			{
				ret.MessDatum = MessDatum;
			}
			else if (DatumAkt > DateMin)
			{
				ret.MessDatum = DatumAkt;
			}

			// These fields have no check and are always copied.
			ret.VerticalAlignmentRefersToChainage = VerticalAlignmentRefersToChainage;
			ret.CantRefersToChainage = CantRefersToChainage;
			ret.KnEntfern = KnEntfern;
			ret.KmKilometer = KmKilometer;
			ret.KmMeter = KmMeter;

			return ret;
		}

		/// <summary>
		/// Strings are compared ordinally and case-sensitively, unlike the lists' GetByName.
		/// Doubles are compared with exact ==, dates by ticks, and DatumAkt is not compared at all.
		/// A null argument gives false.
		/// </summary>
		public bool IsEqual(AnalysisParameterWinlue n)
		{
			if (n == null)
			{
				return false;
			}

			return string.Equals(Name, n.Name)
				&& string.Equals(Description, n.Description)
				&& string.Equals(FileHorAlign, n.FileHorAlign)
				&& string.Equals(FileVerAlign, n.FileVerAlign)
				&& string.Equals(FileCant, n.FileCant)
				&& string.Equals(FileChainage, n.FileChainage)
				&& VerticalAlignmentRefersToChainage == n.VerticalAlignmentRefersToChainage
				&& CantRefersToChainage == n.CantRefersToChainage
				&& string.Equals(FileClearance, n.FileClearance)
				&& DbNr == n.DbNr
				&& Richtkz == n.Richtkz
				&& Guete == n.Guete
				&& string.Equals(StrBereich, n.StrBereich)
				&& string.Equals(StrGegenst, n.StrGegenst)
				&& string.Equals(StrLue, n.StrLue)
				&& string.Equals(StrLueProf, n.StrLueProf)
				&& string.Equals(NlAst, n.NlAst)
				&& DatumErst.Equals(n.DatumErst)
				&& MessDatum.Equals(n.MessDatum)
				&& string.Equals(BearbErst, n.BearbErst)
				&& string.Equals(BearbAkt, n.BearbAkt)
				&& string.Equals(Auftrag, n.Auftrag)
				&& string.Equals(Strecke, n.Strecke)
				&& string.Equals(KnaKuerzel, n.KnaKuerzel)
				&& string.Equals(KnaObjBz, n.KnaObjBz)
				&& string.Equals(KneKuerzel, n.KneKuerzel)
				&& string.Equals(KneObjBz, n.KneObjBz)
				&& KnEntfern == n.KnEntfern
				&& string.Equals(GleisNr, n.GleisNr)
				&& string.Equals(GleisCargo, n.GleisCargo)
				&& Spurweite == n.Spurweite
				&& KmKilometer == n.KmKilometer
				&& KmMeter == n.KmMeter
				;
		}

	}
}
