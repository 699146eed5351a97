/*
 * Vertical curve shapes with explicit codes 1 and 2; no member has value 0.
 */
namespace Brimeto.Rw.JalneLin {
	public enum VerticalCurveType {
		/// <summary>
		/// The vertical circle used as curve for vertical alignment
		/// </summary>
		CIRCLE = 1,

		/// <summary>
		/// The vertical parabola used as curve for vertical alignment
		/// </summary>
		PARABOLA = 2
	}
}
