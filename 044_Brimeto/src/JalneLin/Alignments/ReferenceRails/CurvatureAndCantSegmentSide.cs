/*
 * One set of side values serves both curve direction and cant side; LeftToRight and RightToLeft
 * mark mixed stretches that must be split.
 */
namespace JalneLin.Alignments.ReferenceRails {
	public enum CurvatureAndCantSegmentSide {
		None,
		Left,
		Right,
		LeftToRight,
		RightToLeft
	}

	public static class CurvatureAndCantSegmentSideExtensions {
		/// <summary>
		/// True only for the two pure sides, never for None.
		/// </summary>
		public static bool IsEitherLeftXorRight(this CurvatureAndCantSegmentSide s) {
			return s == CurvatureAndCantSegmentSide.Left || s == CurvatureAndCantSegmentSide.Right;
		}

		public static bool IsSpecialCase(this CurvatureAndCantSegmentSide s) {
			return s == CurvatureAndCantSegmentSide.LeftToRight || s == CurvatureAndCantSegmentSide.RightToLeft;
		}
	}
}
