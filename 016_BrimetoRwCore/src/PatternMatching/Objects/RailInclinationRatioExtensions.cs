/*
 * Maps each rail inclination to its tilt angle in radians as the arctangent of the slope: 1:20
 * gives Math.Atan(0.05) and 1:40 gives Math.Atan(0.025). None gives 0, and any other value throws.
 */
using System;

namespace Brimeto.Rw.Core.PatternMatching.Objects
{
	public static class RailInclinationRatioExtensions
	{
		private static readonly double OneToTwentyAngle = Math.Atan(5.0 / 100.0);
		private static readonly double OneToFortyAngle = Math.Atan(2.5 / 100.0);

		public static double GetAngle(this RailInclinationRatio railInclination)
		{
			switch (railInclination)
			{
				case RailInclinationRatio.None:
					return 0.0;
				case RailInclinationRatio.OneToTwenty:
					return OneToTwentyAngle;
				case RailInclinationRatio.OneToFourty:
					return OneToFortyAngle;
				default:
					throw new ArgumentOutOfRangeException(nameof(railInclination), railInclination, null);
			}
		}
	}
}
