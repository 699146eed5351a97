/*
 * Maps a CollisionStatus to true for any value other than None, for one-way bindings; a null input
 * yields null, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Brimeto.Rw.GedoScan2.Core;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.Converters;

[ValueConversion(typeof(CollisionStatus), typeof(bool))]
public class CollisionStatusToBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
        {
            return null;
        }

        return (CollisionStatus)value != CollisionStatus.None;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
