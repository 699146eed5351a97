namespace Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.Enums
{
  /// <summary>
  /// Status of imported gauge values.
  /// </summary>
  public enum ImportGaugeStatus : int
  {
    /// <summary>
    /// Constant taken from reference data because no gauge is imported.
    /// </summary>
    GaugeConstantLikeReference,

    /// <summary>
    /// Gauge is imported from left and right rails.
    /// </summary>
    GaugeFromLeftRightRail,

    /// <summary>
    /// Gauge is imported from file as distances.
    /// </summary>
    GaugeFromColumn
  }
}
