namespace Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.Enums
{
  /// <summary>
  /// Status if geometric center line is imported.
  /// </summary>
  public enum ImportTrajectoryStatus : int
  {
    /// <summary>
    /// No suitable interpretation is available.
    /// </summary>
    TrajectoryUndefined,

    /// <summary>
    /// Center line is defined by 3D positions (Easting, Northing and Elevation). It's used as trajectory.
    /// </summary>
    TrajectoryFromCenterLine,

    /// <summary>
    /// Trajectory is derived from left and right rail positions (3D).
    /// </summary>
    TrajectoryFromLeftAndRightRail,
  }
}
