/*
 * Two rail sides plus a third member, NULL; ordinals follow declaration order from 0.
 */
namespace ASTCalc {
	/// <summary>
	/// Enumeration pairs with Side in track.kernel
	/// </summary>
	public enum Direction {
		/// <summary>
		/// Left direction
		/// </summary>
		LEFT,

		/// <summary>
		/// Right direction
		/// </summary>
		RIGHT,

		NULL
	}
}
