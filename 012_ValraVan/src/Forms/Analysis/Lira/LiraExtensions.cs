/*
 * Copies WinLUE export parameters between an AnalysisParameterWinlue object and the three
 * sub-panels (track files, clearance file, export settings) of either a LiraParameterPanel or a
 * LiraExportDialog. The public Set methods push one parameter object into all three sub-panels,
 * and the public Get methods fill an object from them. Both fan out to private per-panel overloads
 * that copy field by field. The Set and Get overloads for each sub-panel must stay mirror images;
 * otherwise a value survives only one direction of the round trip.
 */
namespace ValraVan.Forms.Analysis.Lira
{
	using System.Windows.Forms;
	using ValraVan.UI.LiraExport;
	using ValraVan.UI.LiraExport.Internal;

	public static class LiraExtensions
	{
		public static void SetWinLueParameters(this LiraParameterPanel panel, AnalysisParameterWinlue p)
		{
			// A null argument is replaced by a fresh object, so the panels are reset to that
			// object's default values rather than left unchanged.
			if (p == null)
			{
				p = new AnalysisParameterWinlue();
			}

			panel.GedoTrackFilesPanel.SetWinLueParameters(p);
			panel.ClearanceFilePanel.SetWinLueParameters(p);
			panel.LiraExportSettingsPanel.SetWinLueParameters(p);
		}

		public static void SetWinLueParameters(this LiraExportDialog dialog, AnalysisParameterWinlue p)
		{
			if (p == null)
			{
				p = new AnalysisParameterWinlue();
			}

			dialog.GedoTrackFilesPanel.SetWinLueParameters(p);
			dialog.ClearanceFilePanel.SetWinLueParameters(p);
			dialog.LiraExportSettingsPanel.SetWinLueParameters(p);
		}

		public static AnalysisParameterWinlue GetWinLueParameters(this LiraParameterPanel panel, TreeNode node)
		{
			// use values from existing configuration if possible
			AnalysisParameterWinlue p = null;
			// When the node carries AnalysisParameters, the first entry of its WinlueList is
			// filled in place. The call therefore changes the node's stored configuration, and
			// fields the panels do not cover keep their earlier values.
			if (node != null
				&& node.Tag is AnalysisParameters param)
			{
				p = param.WinlueList[0];
			}
			if (p == null)
			{
				p = new AnalysisParameterWinlue();
			}

			panel.GedoTrackFilesPanel.GetWinLueParameters(p);
			panel.ClearanceFilePanel.GetWinLueParameters(p);
			panel.LiraExportSettingsPanel.GetWinLueParameters(p);

			return p;
		}

		public static AnalysisParameterWinlue GetWinLueParameters(this LiraExportDialog dialog)
		{
			// Always starts from a new object, so fields that no panel writes keep their defaults,
			// unlike the node-based overload.
			var p = new AnalysisParameterWinlue();

			dialog.GedoTrackFilesPanel.GetWinLueParameters(p);
			dialog.ClearanceFilePanel.GetWinLueParameters(p);
			dialog.LiraExportSettingsPanel.GetWinLueParameters(p);

			return p;
		}

		#region privates

		private static void SetWinLueParameters(this GedoTrackFilesPanel panel, AnalysisParameterWinlue p)
		{
			panel.HorizontalAlignmentFile = p.FileHorAlign;
			panel.VerticalAlignmentFile = p.FileVerAlign;
			panel.CantFile = p.FileCant;
			panel.ChainageFile = p.FileChainage;
			panel.VerticalAlignmentRefersToChainage = p.VerticalAlignmentRefersToChainage;
			panel.CantRefersToChainage = p.CantRefersToChainage;
		}

		private static void GetWinLueParameters(this GedoTrackFilesPanel panel, AnalysisParameterWinlue p)
		{
			p.FileHorAlign = panel.HorizontalAlignmentFile;
			p.FileVerAlign = panel.VerticalAlignmentFile;
			p.FileCant = panel.CantFile;
			p.FileChainage = panel.ChainageFile;
			p.VerticalAlignmentRefersToChainage = panel.VerticalAlignmentRefersToChainage;
			p.CantRefersToChainage = panel.CantRefersToChainage;
		}

		/// <summary>
		/// The clearance file panel maps only to the single FileClearance path.
		/// </summary>
		private static void SetWinLueParameters(this FileSelectionPanel panel, AnalysisParameterWinlue p)
		{
			panel.SelectedFilename = p.FileClearance;
		}

		private static void GetWinLueParameters(this FileSelectionPanel panel, AnalysisParameterWinlue p)
		{
			p.FileClearance = panel.SelectedFilename;
		}

		private static void SetWinLueParameters(this LiraExportSettingsPanel panel, AnalysisParameterWinlue p)
		{
			panel.DbNr = p.DbNr;
			panel.RichtKz = p.Richtkz;
			panel.Guete = p.Guete;
			panel.StrBereich = p.StrBereich;
			panel.StrGegenst = p.StrGegenst;
			panel.StrLue = p.StrLue;
			panel.StrLueProf = p.StrLueProf;
			panel.NlAst = p.NlAst;
			panel.DatumErst = p.DatumErst;
			panel.MessDatum = p.MessDatum;
			panel.BearbErst = p.BearbErst;
			panel.BearbAkt = p.BearbAkt;
			panel.Auftrag = p.Auftrag;
			panel.Strecke = p.Strecke;
			panel.KnaKuerzel = p.KnaKuerzel;
			panel.KnaObjBz = p.KnaObjBz;
			panel.KneKuerzel = p.KneKuerzel;
			panel.KneObjBz = p.KneObjBz;
			panel.KnEntfern = p.KnEntfern;
			panel.GleisNr = p.GleisNr;
			panel.GleisCargo = p.GleisCargo;
			panel.Spurweite = p.Spurweite;
			// The parameter object stores kilometre and metre as double while the panel uses
			// decimal; this cast and the reverse one in the matching Get overload must stay
			// paired.
			panel.KmKilometer = (decimal)p.KmKilometer;
			panel.KmMeter = (decimal)p.KmMeter;
		}

		private static void GetWinLueParameters(this LiraExportSettingsPanel panel, AnalysisParameterWinlue p)
		{
			p.DbNr = panel.DbNr;
			p.Richtkz = panel.RichtKz;
			p.Guete = panel.Guete;
			p.StrBereich = panel.StrBereich;
			p.StrGegenst = panel.StrGegenst;
			p.StrLue = panel.StrLue;
			p.StrLueProf = panel.StrLueProf;
			p.NlAst = panel.NlAst;
			p.DatumErst = panel.DatumErst;
			p.MessDatum = panel.MessDatum;
			p.BearbErst = panel.BearbErst;
			p.BearbAkt = panel.BearbAkt;
			p.Auftrag = panel.Auftrag;
			p.Strecke = panel.Strecke;
			p.KnaKuerzel = panel.KnaKuerzel;
			p.KnaObjBz = panel.KnaObjBz;
			p.KneKuerzel = panel.KneKuerzel;
			p.KneObjBz = panel.KneObjBz;
			p.KnEntfern = panel.KnEntfern;
			p.GleisNr = panel.GleisNr;
			p.GleisCargo = panel.GleisCargo;
			p.Spurweite = panel.Spurweite;
			p.KmKilometer = (double)panel.KmKilometer;
			p.KmMeter = (double)panel.KmMeter;
		}

		#endregion privates
	}
}
