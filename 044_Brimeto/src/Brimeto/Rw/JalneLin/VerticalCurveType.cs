/*
 * Vertical curve shapes with explicit codes 1 and 2; no member has value 0. The other members are
 * the names callers use for the same two shapes: Circular, Kreisbogen and Sectional (a circle per
 * section) for CIRCLE; Parabola, Parabel, Continuous and DinFuerStrassenbau (the road-design
 * parabola) for PARABOLA.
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
		Kreisbogen = CIRCLE,
		Sectional = CIRCLE,
		Parabola = PARABOLA,
		Parabel = PARABOLA,
		Continuous = PARABOLA,
		DinFuerStrassenbau = PARABOLA
	}
}
