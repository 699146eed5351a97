namespace Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.Enums
{
  /// <summary>
  /// Status of imported cant values.
  /// </summary>
  public enum ImportInclinationStatus : int
  {
    /// <summary>
    /// Constant taken because no left/right rail is defined.
    /// </summary>
    InclinationConstantZero,

    /// <summary>
    /// Cant/inclination is used from left and right rails.
    /// </summary>
    InclinationFromLeftRightRail,

    /// <summary>
    /// Cant/inclination is imported from file.
    /// </summary>
    InclinationFromColumn
  }
}
