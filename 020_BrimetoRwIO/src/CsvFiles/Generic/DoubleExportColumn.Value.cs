/*
 * The value half of DoubleExportColumn: formats the selected double with the column's unit
 * display style. OmitNanAndInfinity writes an empty field for NaN and infinities, Signed puts a
 * plus sign before values that are not negative.
 */
using System.Globalization;

namespace Brimeto.Rw.IO.CsvFiles.Generic
{
    public partial class DoubleExportColumn<T>
    {
        public string Value(T item)
        {
            var value = _selector(item);
            var formatProvider = _formatProvider ?? CultureInfo.CurrentCulture;
            switch (_specialNumberFormatting)
            {
                case DoubleExportColumnSpecialNumberFormatting.OmitNanAndInfinity:
                    if (double.IsNaN(value) || double.IsInfinity(value))
                    {
                        return string.Empty;
                    }
                    break;
                case DoubleExportColumnSpecialNumberFormatting.Signed:
                    var text = _style.Format(value, formatProvider);
                    return value >= 0 ? "+" + text : text;
            }
            return _style.Format(value, formatProvider);
        }
    }
}
