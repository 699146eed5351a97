/*
 * Pairs a field separator with a decimal separator as read-only values; a default instance holds
 * '\0' for both.
 */
namespace Brimeto.Rw.IO.CsvFiles
{
    public struct CsvSeparators
    {
        public readonly char FieldSeparator;

        public readonly char DecimalSeparator;

        public CsvSeparators(char fieldSeparator, char decimalSeparator)
        {
            FieldSeparator = fieldSeparator;
            DecimalSeparator = decimalSeparator;
        }
    }
}
