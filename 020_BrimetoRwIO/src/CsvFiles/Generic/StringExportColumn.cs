/*
 * Defines a column that exports, unchanged, whatever string the selector returns for a row. Its
 * header is the given name with no unit suffix.
 */
using System;

namespace Brimeto.Rw.IO.CsvFiles.Generic
{
    /// <summary>
    /// A csv column which exports a generic string.
    /// </summary>
    /// <typeparam name="T">The Type of items which are exported (rows)</typeparam>
    public class StringExportColumn<T> : ICsvExportColumn<T>
    {
        /// <summary>
        /// Constructs an instance of <see cref="StringExportColumn{T}"/>.
        /// </summary>
        /// <param name="name">The CVS column name without unit symbol.</param>
        /// <param name="selector">A function which returns for a T the according string value.</param>
        public StringExportColumn(string name, Func<T, string> selector) {
            // Both checks run in the constructor, so a bad definition fails when the column set is
            // built rather than on the first row written.
            if (string.IsNullOrEmpty(name)) { throw new ArgumentException(nameof(name)); }
            Header    = name;
            _selector = selector ?? throw new ArgumentNullException(nameof(selector));
        }

        /// <summary>
        /// Returns the CVS column name.
        /// </summary>
        public string Header { get; }

        /// <summary>
        /// Returns the CVS column data.
        /// </summary>
        public string Value(T item) => _selector(item);
        
        private readonly Func<T, string> _selector;

    }
}
