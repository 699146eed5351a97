/*
 * Provides a column that ignores the row item and emits a running counter, starting at 1 unless
 * another start value is given.
 */
namespace Brimeto.Rw.IO.CsvFiles.Generic
{
    public class AutoincrementExportColumn<T> : ICsvExportColumn<T>
    {
        private int _value;

        public AutoincrementExportColumn(string header) : this(header, 1) { }

        public AutoincrementExportColumn(string header, int firstValue) {
            Header = header;
            _value = firstValue;
        }

        public string Header { get; }
        public string Value(T item) {
            // The counter lives in the column instance, so reusing one instance continues its
            // numbering. The number is formatted with the current culture.
            var s = _value.ToString();
            _value++;
            return s;
        }
    }
}
