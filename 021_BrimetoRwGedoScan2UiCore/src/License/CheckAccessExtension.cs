/*
 * Lets XAML use an AppArmor.Check result for a module id, passed through the optional Converter
 * with null target type and parameter; any exception yields the converted false instead.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Brimeto.Rw.GedoScan2.Ui.Core.License;

public class CheckAccessExtension : MarkupExtension
{
    private readonly uint _id;

    public IValueConverter? Converter { get; set; }

    public CheckAccessExtension(uint id)
    {
        _id = id;
    }

    /// <summary>
    /// Evaluated once when the XAML loads, so the value does not follow later licence changes.
    /// </summary>
    public override object? ProvideValue(IServiceProvider? serviceProvider)
    {
        try
        {
            var check = AppArmor.Check(_id);

            return Converter != null ? Converter.Convert(check, null!, null!, CultureInfo.CurrentCulture) : check;
        }
        catch (Exception)
        {
            return Converter != null ? Converter.Convert(false, null!, null!, CultureInfo.CurrentCulture) : false;
        }
    }
}
