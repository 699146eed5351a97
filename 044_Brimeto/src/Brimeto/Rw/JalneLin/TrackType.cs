/*
 * Explicit codes 0 (Unknown) to 5; stored values depend on these numbers.
 */
namespace Brimeto.Rw.JalneLin {
	public enum TrackType {
		Unknown = 0,
		DBNorm = 1,
		Singapore = 2,
		Switzerland = 3,
		Manually = 4,
		DB2020 = 5
	}
}
