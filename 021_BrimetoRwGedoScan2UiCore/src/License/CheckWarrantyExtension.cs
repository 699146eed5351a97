/*
 * Supplies XAML with whether a module id has update warranty, read once at load; before Initialize
 * or in demo mode it is false.
 */
using System;
using System.Linq;
using System.Windows.Markup;

namespace Brimeto.Rw.GedoScan2.Ui.Core.License;

public class CheckWarrantyExtension : MarkupExtension
{
    private readonly uint _id;

    public CheckWarrantyExtension(uint id)
    {
        _id = id;
    }

    public override object? ProvideValue(IServiceProvider? serviceProvider)
    {
        var has = AppArmor.WarrantyContracts.Contains(_id);

        return has;
    }
}
