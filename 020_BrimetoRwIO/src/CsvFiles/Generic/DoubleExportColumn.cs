/*
 * Defines a column that exports a double taken from each row by a selector. It stores a unit
 * display style, an optional format provider and a special-number formatting mode for formatting
 * each value. The header is built once, from the name and the unit symbol.
 */
using System;
using Brimeto.Rw.Core.Units;

namespace Brimeto.Rw.IO.CsvFiles.Generic
{
    /// <summary>
    /// A csv column which exports a double value.
    /// </summary>
    /// <typeparam name="T">The Type of items which are exported (rows)</typeparam>
    public partial class DoubleExportColumn<T> : ICsvExportColumn<T>
    {
        /// <summary>
        /// Constructs an instance of <see cref="DoubleExportColumn{T}"/>.
        /// </summary>
        /// <param name="name">The CVS column name without unit symbol.</param>
        /// <param name="style">(NewUnit,) ConversionFactor and Unit symbol.</param>
        /// <param name="selector">A function which returns for a T the according value.</param>
        public DoubleExportColumn(string name, UnitDisplayStyle style, IFormatProvider? formatProvider, Func<T, double> selector) : this(name, style, formatProvider, selector, DoubleExportColumnSpecialNumberFormatting.Default) {}
        /// <summary>
        /// This overload takes an explicit special-number mode; the shorter overload passes
        /// DoubleExportColumnSpecialNumberFormatting.Default.
        /// </summary>
        public DoubleExportColumn(string name, UnitDisplayStyle style, IFormatProvider? formatProvider, Func<T, double> selector, DoubleExportColumnSpecialNumberFormatting specialNumberFormatting) {
            // A null or empty name throws ArgumentException, and a null selector throws
            // ArgumentNullException. The format provider may be null.
            if (string.IsNullOrEmpty(name)) { throw new ArgumentException(nameof(name)); }
            // The unit symbol is appended in brackets. For example, "Gauge" with a unit whose
            // symbol is "mm" becomes "Gauge[mm]".
            Header               = name + "[" + style.Unit.Symbol() + "]";
            _style               = style;
            _selector            = selector ?? throw new ArgumentNullException(nameof(selector));
            _formatProvider      = formatProvider;
            _specialNumberFormatting = specialNumberFormatting;
        }
        
        /// <summary>
        /// Returns the CVS column name with unit symbol.
        /// </summary>
        public string Header { get; }

        private readonly UnitDisplayStyle _style;
        private readonly Func<T, double>  _selector;
        private readonly IFormatProvider? _formatProvider;
        private readonly DoubleExportColumnSpecialNumberFormatting _specialNumberFormatting;


    }
}
