/*
 * The setup half of GaugeCantTwistWriter: the separator, the comment line with unit system and
 * decimal separator, the header, and the large-unit value cell that WriteLine appends.
 */
using System;
using System.Globalization;
using System.Text;

namespace Brimeto.Rw.IO.CsvFiles.Track
{
    public partial class GaugeCantTwistWriter
    {
        private void Initialize(string columnSeparator, NumberFormatInfo nf)
        {
            if (columnSeparator.Length != 1)
                throw new ArgumentException(columnSeparator);
            FieldSeparator = columnSeparator[0];
            CommentQualifier = "#";
            WriteComment("UnitSystem=" + _system + FieldSeparator + "DecimalSeparator=" + nf.NumberDecimalSeparator);
            WriteFields(Header());
        }

        private void AppendLarge(double value, StringBuilder sb)
        {
            sb.Append(_large.Format(value, _nf));
            sb.Append(FieldSeparator);
        }
    }
}
