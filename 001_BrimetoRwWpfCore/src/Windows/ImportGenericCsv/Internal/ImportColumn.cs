/*
 * Holds one input column's index, assigned usage and unit, and raises change notifications for UI
 * binding. Changing the usage or unit system rebuilds the list of offered units and resets the
 * chosen unit if it is no longer offered. TryExtractValueFromRow parses this column's cell with
 * invariant culture and scales it by the unit's conversion factor, so mapped columns combine in
 * one common unit.
 */
using System.Globalization;
using System.Linq;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.Enums;

// ReSharper disable once CheckNamespace
namespace Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.Internal
{
    public class ImportColumn : ViewModelBase
    {
        /// <summary>
        /// Invariant parsing makes "1.5" mean 1.5 whatever the UI culture is.
        /// </summary>
        private static readonly NumberFormatInfo Invariant = NumberFormatInfo.InvariantInfo;

        private ImportColumnUsage _importColumnUsage;
        private DistanceUnitSystem _unitSystem;

        private Unit[] _units;
        private Unit _unit;

        /// <summary>
        /// Update returns early while the column is unused, so Units stays null until a usage is
        /// assigned.
        /// </summary>
        internal ImportColumn(int columnIndex, DistanceUnitSystem system)
        {
            ColumnIndex = columnIndex;
            ImportColumnUsage = ImportColumnUsage.Unused;
            Unit = Unit.Meter;
            UnitSystem = system;
        }

        public int ColumnIndex { get; }

        public int DisplayIndex => ColumnIndex + 1;

        public ImportColumnUsage ImportColumnUsage
        {
            get => _importColumnUsage;
            set
            {
                if (_importColumnUsage != value)
                {
                    _importColumnUsage = value;
                    OnPropertyChanged(nameof(ImportColumnUsage));
                    // IsUsed is derived from the usage, so its binding has to be notified here as
                    // well.
                    OnPropertyChanged(nameof(IsUsed));
                    Update();
                }
            }
        }

        public bool IsCant => ImportColumnUsage is ImportColumnUsage.CantPositiveOnTheRight or ImportColumnUsage.CantPositiveOnTheLeft;

        public DistanceUnitSystem UnitSystem
        {
            get => _unitSystem;
            set
            {
                if (_unitSystem != value)
                {
                    _unitSystem = value;
                    OnPropertyChanged(nameof(UnitSystem));
                    Update();
                }
            }
        }

        public bool IsUsed => ImportColumnUsage is not ImportColumnUsage.Unused;

        public Unit[] Units
        {
            get => _units;
            set
            {
                if (_units != value)
                {
                    _units = value;
                    OnPropertyChanged(nameof(Units));
                }
            }
        }

        public Unit Unit
        {
            get => _unit;
            set
            {
                if (_unit != value)
                {
                    _unit = value;
                    OnPropertyChanged(nameof(Unit));
                }
            }
        }

        public bool TryExtractValueFromRow(string[] rowData, out double rawValue)
        {
            // Calling this on an unused column throws instead of returning false, so callers
            // select columns by usage first.
            if (!IsUsed) throw new InvalidOperationException("column not used");
            ArgumentNullException.ThrowIfNull(rowData, nameof(rowData));

            var index = ColumnIndex;
            // A row too short to reach this column fails the cell instead of throwing.
            if (index < 0 || index >= rowData.Length)
            {
                rawValue = double.NaN;
                return false;
            }

            // A comma becomes a dot, so "1,25" parses as 1.25, but "1,234.5" becomes "1.234.5" and
            // fails. A null cell is treated as empty and fails.
            if (double.TryParse((rowData[index] ?? string.Empty).Replace(',', '.'), NumberStyles.Float, Invariant, out var value))
            {
                rawValue = value / Unit.ConversionFactor();
                return true;
            }

            rawValue = double.NaN;
            return false;
        }

        private void Update()
        {
            if (!IsUsed)
                return;

            Unit[] allowed =
            [
                Unit.Meter,
                Unit.Inch,
                Unit.UsSurveyFoot,
                Unit.Foot,
                Unit.Degree,
                Unit.Gon
            ];

            var units = UnitSystem.DistanceUnits().Intersect(allowed).ToList();

            // Angle units are appended only for cant columns. Every other usage is offered only
            // distance units from the current system.
            if (IsCant)
                units.AddRange(UnitExtensions.Angles);

            Units = units.ToArray();
            EnsureValidSelection();
        }

        /// <summary>
        /// If the current unit is no longer offered, this falls back to meter or the system's foot
        /// unit, and otherwise to the first offered unit.
        /// </summary>
        private void EnsureValidSelection()
        {
            if (Units.Contains(Unit))
                return;

            switch (UnitSystem)
            {
                case DistanceUnitSystem.Metric: Unit = Unit.Meter; break;
                case DistanceUnitSystem.UsSurveyFeet: Unit = Unit.UsSurveyFoot; break;
                case DistanceUnitSystem.InternationalFeet: Unit = Unit.Foot; break;
                default: Unit = Units[0]; break;
            }
        }
    }
}
