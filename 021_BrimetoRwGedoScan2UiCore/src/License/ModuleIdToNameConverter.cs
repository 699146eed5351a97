/*
 * One-way converter from a module id to its localized name through AppArmor.NameOf: null passes
 * through, unknown ids give null, and ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Brimeto.Rw.GedoScan2.Ui.Core.License;

[ValueConversion(typeof(uint), typeof(string))]
public class ModuleIdToNameConverter : IValueConverter
{
    /// <summary>
    ///     <see cref="IValueConverter.Convert" />
    /// </summary>
    public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
        {
            return null;
        }

        // Only a boxed uint is accepted, so a boxed int such as 201 throws.
        if (value is not uint id)
        {
            throw new ArgumentException("invalid type for converter, expected uint, but got " + value.GetType().Name);
        }

        var name = AppArmor.NameOf(id);

        return name;
    }

    /// <summary>
    ///     <see cref="IValueConverter.ConvertBack" />
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
