namespace Brimeto.Rw.Wpf.Core.Windows.TrackCoordinateExportOptions
{
  /// <summary>
  /// Reference axis.
  /// </summary>
  public enum TrackCoordinateExportAxisReference
  {
    /// <summary>
    /// Export to track center axis
    /// </summary>
    TrackCenter,
    /// <summary>
    /// Export to 3D axis
    /// </summary>
    TrackAxis3D
  }
}
