/*
 * Gives the height and position reference rail at a local station.
 */
using Brimeto.Rw.Core;

namespace JalneLin.Interfaces {
	public interface IAlignmentReferenceRailData {
		double LocalStation { get; }

		Side HeightReferenceRail { get; }

		Side PositionReferenceRail { get; }
	}
}
