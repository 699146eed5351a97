/*
 * Bogie choice in the wagon editor: none, a standard bogie, or a Jacobs bogie shared by two car
 * bodies.
 */
namespace Brimeto.Rw.Wpf.Core.Windows.WagonEditor
{
  /// <summary>
  /// Defines the bogie type that is used to create wagon elements.
  /// </summary>
  public enum WagonEditorBogieType : int
  {
    None, Standard, JacobsBogie
  }
}
