/*
 * Defines a column that exports a station taken from each row by a selector. The station is
 * formatted through its own Format method, using a fixed global-station format, a unit display
 * style and an optional format provider. The header appends the unit symbol in brackets to the
 * name, like the double column.
 */
using System;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;

namespace Brimeto.Rw.IO.CsvFiles.Generic
{
    /// <summary>
    /// Helper class that creates a CSV column for a GlobalStation object.
    /// </summary>
    /// <typeparam name="T">The Type of items which are exported (rows)</typeparam>
    public sealed class GlobalStationExportColumn<T> : ICsvExportColumn<T>
    {
        public GlobalStationExportColumn(string name, UnitDisplayStyle style, IFormatProvider? formatProvider, GlobalStationFormat globalStationFormat, Func<T, Station> selector) {
            // A null or empty name throws ArgumentException; the selector is stored as given.
            if (string.IsNullOrEmpty(name)) { throw new ArgumentException(nameof(name)); }
            Header               = name + "[" + style.Unit.Symbol() + "]";
            _style               = style;
            _selector            = selector;
            _globalStationFormat = globalStationFormat;
            _formatProvider      = formatProvider;
        }

        /// <summary>
        /// Returns the CVS column name with unit symbol.
        /// </summary>
        public string Header { get; }

        /// <summary>
        /// The last argument to Format is always false for this column.
        /// </summary>
        public string Value(T item) => _selector(item).Format(_globalStationFormat, _style, _formatProvider, false);

        private readonly UnitDisplayStyle         _style;
        private readonly Func<T, Station>         _selector;
        private readonly IFormatProvider?    _formatProvider;
        private readonly GlobalStationFormat _globalStationFormat;

    }
}
