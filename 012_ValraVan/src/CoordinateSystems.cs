/*
 * Names of the two values of AnalysisParameterCommon.CoordSystem and AnalysisParameterDxf.CoordSystem
 * (AnalysisParameters.CoordinateSystem): 0 is the project (global, track) system, in which the
 * points are turned by the track's cant when read, and 1 the local (rail, special) system of the
 * railway engineer's view that WinLUE and Banedanmark always use.
 */
namespace ValraVan
{
	public enum CoordinateSystemType
	{
		Track = AnalysisParameters.CoordinateSystem.GlobalSystem,
		Spezial = AnalysisParameters.CoordinateSystem.RailSystem,
	}

	public static class CoordinateSystems
	{
		public const int Project = (int)AnalysisParameters.CoordinateSystem.GlobalSystem;
		public const int Local = (int)AnalysisParameters.CoordinateSystem.RailSystem;
	}

	public static class CoordSystemEnum
	{
		public const int Original = (int)AnalysisParameters.CoordinateSystem.GlobalSystem;
		public const int Transformed = (int)AnalysisParameters.CoordinateSystem.RailSystem;
	}
}
