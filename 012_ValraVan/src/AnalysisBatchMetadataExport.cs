/*
 * Writes the metadata of every section of one DXF evaluation node (level 1 of the evaluation
 * tree) into one CSV file: one header line, then one line per section in tree order with its
 * name, chainage, gauge, cant and the position of the first track's centre line, in the current
 * big-distance unit with three decimals (the values the DXF template placeholders take, without
 * the unit, which the last column names).
 */
namespace ValraVan
{
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using System.Windows.Forms;
	using Veldemex.Units;

	public class AnalysisBatchMetadataExport
	{
		private const string Separator = ";";

		private readonly TreeNode node;

		public AnalysisBatchMetadataExport(TreeNode node)
		{
			this.node = node;
		}

		public void Export(string filename, UnitManager unitManager)
		{
			var unit = unitManager.BigDistanceUnit;
			var lines = new List<string>
			{
				string.Join(Separator, "Name", "Chainage", "Gauge", "Cant", "East", "North", "Elevation", "Unit"),
			};

			foreach (TreeNode sectionNode in this.node.Nodes)
			{
				var sect = sectionNode.Tag as ClassSection;
				if (sect == null)
				{
					continue;
				}

				var track = sect.TrackSet[0];
				lines.Add(string.Join(
					Separator,
					sect.Name,
					unit.GetValueAsString(sect.Station, 3, false),
					unit.GetValueAsString(track.RightRail - track.LeftRail, 3, false),
					unit.GetValueAsString(track.Cant, 3, false),
					unit.GetValueAsString(track.CenterLine.X, 3, false),
					unit.GetValueAsString(track.CenterLine.Y, 3, false),
					unit.GetValueAsString(track.CenterLine.Z, 3, false),
					unit.Extension));
			}

			File.WriteAllLines(filename, lines, Encoding.UTF8);
		}
	}
}
