/*
 * Turns an enum type into display strings by reading each value's DescriptionAttribute through
 * reflection, one string per value in Enum.GetValues order; both methods are lazy iterators, so
 * nothing runs until the result is enumerated.
 */
using System.ComponentModel;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Enums;

public static class EnumExtension {
    /// <summary>
    /// Gets a collection of all enum values descriptions
    /// </summary>
    public static IEnumerable<string> GetEnumDescription(Type value) {
        foreach (object enumValue in Enum.GetValues(value)) {
            var descriptionAttribute = value.GetField(enumValue.ToString() ?? string.Empty
                )?.GetCustomAttributes(typeof(DescriptionAttribute), false).SingleOrDefault() as DescriptionAttribute;
            yield return descriptionAttribute?.Description ?? "";
        }
    }

    /// <summary>
    /// Gets a collection of all enum values with their description
    /// </summary>
    public static IEnumerable<string> GetEnumWithDescription(Type value, string separator) {
        foreach (object enumValue in Enum.GetValues(value)) {
            var descriptionAttribute = value.GetField(enumValue.ToString() ?? string.Empty
                )?.GetCustomAttributes(typeof(DescriptionAttribute), false).SingleOrDefault() as DescriptionAttribute;
            // A value without a description still yields its name and the separator: Foo with
            // description Bar and separator " - " gives "Foo - Bar", and without a description
            // gives "Foo - ".
            yield return $"{enumValue}{separator}{descriptionAttribute?.Description}";
        }
    }
}
