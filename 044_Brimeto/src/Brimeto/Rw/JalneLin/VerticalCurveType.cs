/*
 * Vertical curve shapes with explicit codes 1 and 2; no member has value 0. The other members are
 * the names callers use for the same two shapes: Circular and Sectional (a circle per section) for
 * CIRCLE; Parabola, Continuous and DinFuerStrassenbau (the road-design parabola) for PARABOLA.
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
		PARABOLA = 2,

		Circular = CIRCLE,
		Sectional = CIRCLE,
		Parabola = PARABOLA,
		Continuous = PARABOLA,
		DinFuerStrassenbau = PARABOLA
	}
}
