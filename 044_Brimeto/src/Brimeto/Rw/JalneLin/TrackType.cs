/*
 * Explicit codes 0 (Unknown) to 5; stored values depend on these numbers. The other members are
 * the names the design-data import and the line export use: Db2020 and Db85 for the DB standards,
 * and the general track kinds (Dim2, Dim360 with fixed or variable gauge, Line), which are
 * computed like manually defined tracks.
 */
namespace Brimeto.Rw.JalneLin {
	public enum TrackType {
		Unknown = 0,
		DBNorm = 1,
		Singapore = 2,
		Switzerland = 3,
		Manually = 4,
		DB2020 = 5,
		Db2020 = DB2020,
		Db85 = DBNorm,
		Dim2 = Manually,
		Dim2VariableGauge = Manually,
		Dim360 = Manually,
		Dim360VariableGauge = Manually,
		Line = Manually
	}
}
