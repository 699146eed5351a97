/*
 * Holds one named, serializable parameter set for the analysis export, with fields for route,
 * section, track, issuer, date, code and comment. The full constructor and Clone replace missing
 * text and a non-positive code with defaults. IsEqual compares every field. The list type copies
 * deeply, element by element, and finds sets by name without regard to case.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValraVan.Forms.Analysis.Banedanmark
{
	[Serializable]
	public class AnalysisParameterBanedanmark
	{
		/// <summary>
		/// Clone treats a date on or before this value as unset.
		/// </summary>
		[NonSerialized]
		private static readonly DateTime DateMin = new DateTime(1900, 01, 01);

		public int RouteId;

		public int Section;

		public int TrackNumber;

		public string Name = "Standard";

		public string Description = String.Empty;

		public string Issuer = String.Empty;

		/// <summary>
		/// The default is the construction time, so two default instances made at different moments
		/// are not IsEqual.
		/// </summary>
		public DateTime Date = DateTime.Now;

		public int Code = 1;

		public string Comment = String.Empty;

		public AnalysisParameterBanedanmark()
		{
		}

		public AnalysisParameterBanedanmark(string name)
		{
			Name = name;
		}

		public AnalysisParameterBanedanmark(string name, string description, int routeId, int section, int trackNo,
			string issuer, DateTime date, int code, string comment)
		{
			Name = name ?? "Standard";
			Description = description ?? String.Empty;
			RouteId = routeId;
			Section = section;
			TrackNumber = trackNo;
			Issuer = issuer ?? String.Empty;
			Date = date;
			// A code of zero or less is stored as 1.
			Code = code <= 0 ? 1 : code;
			// When no comment is given, the text is looked up in the code table using the raw
			// code, not the adjusted one. For example, code 0 stores Code 1 but looks up 0. A
			// failed lookup falls through to an empty comment.
			if (!String.IsNullOrEmpty(comment) || ValraVan.PriviRio.Elronor.Codes.TryGetValue(code, out comment))
			{
				Comment = comment;
			}
			else
			{
				Comment = String.Empty;
			}
		}

		public AnalysisParameterBanedanmark Clone()
		{
			return new AnalysisParameterBanedanmark()
			{
				Name = Name ?? String.Empty,
				Description = Description ?? String.Empty,
				RouteId = RouteId,
				Section = Section,
				TrackNumber = TrackNumber,
				Issuer = Issuer ?? String.Empty,
				Date = Date > DateMin ? Date : DateTime.Now,
				Code = Code > 0 ? Code : 1,
				Comment = Comment ?? String.Empty
			};
		}

		public bool IsEqual(AnalysisParameterBanedanmark other)
		{
			if (other == null)
			{
				return false;
			}

			// Names are compared ordinally and case-sensitively here, while GetByName ignores
			// case.
			return String.Equals(Name, other.Name) && String.Equals(Description, other.Description) &&
				   RouteId == other.RouteId && Section == other.Section && TrackNumber == other.TrackNumber &&
				   String.Equals(Issuer, other.Issuer) && Date.Equals(other.Date)
			       && Code == other.Code && String.Equals(Comment, other.Comment);
		}
	}

	[Serializable]
	public class AnalysisParameterBanedamarkList : List<AnalysisParameterBanedanmark>
	{
		
		public AnalysisParameterBanedamarkList Clone()
		{
			var result = new AnalysisParameterBanedamarkList();
			// Each element is cloned, so changes to the copy never reach the original entries.
			result.AddRange(this.Select(s => s.Clone()));
			return result;
		}

		public AnalysisParameterBanedanmark GetByName(string name)
		{
			// Returns the first entry whose name matches, ignoring case, or null if there is none.
			return this.FirstOrDefault(f => String.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
		}
	}
}
