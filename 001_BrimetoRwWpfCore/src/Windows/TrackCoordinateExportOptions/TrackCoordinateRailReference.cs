namespace Brimeto.Rw.Wpf.Core.Windows.TrackCoordinateExportOptions
{
  /// <summary>
  /// Reference to the rail on a track.
  /// </summary>
  public enum TrackCoordinateRailReference
  {
    /// <summary>
    /// Inner edge of the rail (in Germany referred to Schienenkante).
    /// </summary>
    InnerEdge,

    /// <summary>
    /// Middle of rail head (in Germany referred to Schienenkopfmitte)
    /// </summary>
    MidOfRailHead,

    /// <summary>
    /// The running edge, which is the inner edge.
    /// </summary>
    RunningEdge = InnerEdge
  }
}
