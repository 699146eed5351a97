/*
 * Argument guards shared by the Callarel libraries: Guard returns the value it is given, or throws an
 * ArgumentException when the value is null, an empty string or false.
 */
namespace Brimeto.Callarel.Validation;

public static class GuardApiExtensions
{
  public static T Guard<T>(this T value, string? name = null) => value.Guard(null, name);

  public static T Guard<T>(this T value, string? message, string? name)
  {
    if (value is null)
      throw new ArgumentNullException(name, message ?? "Value cannot be null.");
    if (value is string text && text.Length == 0)
      throw new ArgumentException(message ?? "Value cannot be empty.", name);
    if (value is false)
      throw new ArgumentException(message ?? "Condition is not met.", name);
    return value;
  }
}
