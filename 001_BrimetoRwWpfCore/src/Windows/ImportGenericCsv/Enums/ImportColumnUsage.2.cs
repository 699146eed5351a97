namespace Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.Enums
{
  /// <summary>
  /// When column separator is not tab or space, this enum indicates if and how the
  /// column is interpreted. If an interpretation is not possible the value <see cref="Unused"/>
  /// is used.
  /// </summary>
  public enum ImportColumnUsage : int
  {
    /// <summary>
    /// Not used columns.
    /// </summary>
    Unused,

    /// <summary>
    /// Left rail Easting.
    /// </summary>
    LeftRailEasting,

    /// <summary>
    /// Left rail Northing.
    /// </summary>
    LeftRailNorthing,

    /// <summary>
    /// Left rail elevation.
    /// </summary>
    LeftRailElevation,

    /// <summary>
    /// Center line Easting.
    /// </summary>
    CenterLineEasting,

    /// <summary>
    /// Center line Northing.
    /// </summary>
    CenterLineNorthing,

    /// <summary>
    /// Center line elevation.
    /// </summary>
    CenterLineElevation,

    /// <summary>
    /// Right rail Easting.
    /// </summary>
    RightRailEasting,

    /// <summary>
    /// Right rail Northing.
    /// </summary>
    RightRailNorthing,

    /// <summary>
    /// Right rail elevation.
    /// </summary>
    RightRailElevation,

    /// <summary>
    /// Signed cant in millimeters.
    /// </summary>
    CantPositiveOnTheRight,
    /// <summary>
    /// Signed cant in millimeters.
    /// </summary>
    CantPositiveOnTheLeft,

    /// <summary>
    /// Gauge.
    /// </summary>
    Gauge,
  }
}

namespace Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.Enums
{
  public static class ImportColumnUsageExtensions
  {
    /// <summary>
    /// True for either cant sign convention, so callers can find a cant column whichever sign
    /// it uses.
    /// </summary>
    public static bool IsCant(this ImportColumnUsage usage)
    {
      return usage == ImportColumnUsage.CantPositiveOnTheRight || usage == ImportColumnUsage.CantPositiveOnTheLeft;
    }
  }
}
