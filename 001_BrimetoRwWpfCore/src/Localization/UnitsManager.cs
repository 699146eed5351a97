using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using System;

namespace Brimeto.Rw.Wpf.Core.Localization
{
    /// <summary>
    /// Simple class that defines how to display the model values on the GUI. Unit type and
    /// amount of digits. This class doesn't know anything about national systems, it just
    /// describes three different unit systems.     
    /// </summary>
    internal class UnitDisplayStyleSystem
    {
        /// <summary>
        /// Define metric
        /// </summary>
        public static readonly UnitDisplayStyleSystem GuiMetric =
            new UnitDisplayStyleSystem(Unit.Meter, 3, Unit.Millimeter, 1, Unit.Gon, 3);

        /// <summary>
        /// Export Metric, export has (more) accuracy than GUI (all digits shown in files)
        /// </summary>
        public static readonly UnitDisplayStyleSystem AsciiExportMetric =
            new UnitDisplayStyleSystem(Unit.Meter, 4, Unit.Millimeter, 1, Unit.Gon, 3);

        /// <summary>
        /// Define International feet
        /// </summary>
        public static readonly UnitDisplayStyleSystem GuiInternationalFeet =
            new UnitDisplayStyleSystem(Unit.InternationalFoot, 4, Unit.InternationalInch, 2, Unit.Gon, 3);

        /// <summary>
        /// Export International feet (all digits shown in files)
        /// </summary>
        public static readonly UnitDisplayStyleSystem AsciiExportInternationalFeet =
            new UnitDisplayStyleSystem(Unit.InternationalFoot, 4, Unit.InternationalInch, 2, Unit.Gon, 3);

        /// <summary>
        /// Define US Survey feet
        /// </summary>
        public static readonly UnitDisplayStyleSystem GuiUsSurveyFeet =
            new UnitDisplayStyleSystem(Unit.UsSurveyFoot, 4, Unit.UsSurveyInch, 2, Unit.Gon, 3);

        /// <summary>
        /// Export US Survey feet (all digits shown in files)
        /// </summary>
        public static readonly UnitDisplayStyleSystem AsciiExportUsSurveyFeet =
            new UnitDisplayStyleSystem(Unit.UsSurveyFoot, 4, Unit.UsSurveyInch, 2, Unit.Gon, 3);

        private UnitDisplayStyleSystem(Unit largeDistance, int largeDistancedecimalPlaces, Unit smallDistance,
            int smallDistanceDecimalPlaces, Unit angle, int angleDecimalPlaces)
        {
            LargeDistanceStyle = new UnitDisplayStyle(largeDistance, largeDistancedecimalPlaces);
            SmallDistanceStyle = new UnitDisplayStyle(smallDistance, smallDistanceDecimalPlaces);
            AngleStyle = new UnitDisplayStyle(angle, angleDecimalPlaces);
        }

        internal UnitDisplayStyle LargeDistanceStyle { get; }

        internal UnitDisplayStyle SmallDistanceStyle { get; }

        internal UnitDisplayStyle AngleStyle { get; }

        /// <summary>
        /// This method gets the unit and number of decimals for the whole application based on the unit system and unit type
        /// </summary>
        /// <param name="type">The type of unit you want to get the unit and the number of decimals of</param>
        /// <returns>Unit and number of decimals for the whole application based on the unit system and unit type</returns>
        internal UnitDisplayStyle GetStyle(UnitType type)
        {
            switch (type)
            {
                case UnitType.SmallDistance: return SmallDistanceStyle;
                case UnitType.LargeDistance: return LargeDistanceStyle;
                case UnitType.Angle: return AngleStyle;
                default: throw new NotSupportedException($"No style defined for unit type '{type}'");
            }
        }

        /// <summary>
        /// This method gets the distance unit system and the unit type to return the unit/decimals to display in the GUI
        /// </summary>
        /// <param name="system">System of units that the localized object will use</param>
        /// <param name="type">Type of unit (small distance, large distance or angle)</param>
        public static UnitDisplayStyle GetGuiStyle(DistanceUnitSystem system, UnitType type)
        {
            switch (system)
            {
                case DistanceUnitSystem.Metric: return GuiMetric.GetStyle(type);
                case DistanceUnitSystem.InternationalFoot: return GuiInternationalFeet.GetStyle(type);
                case DistanceUnitSystem.UsSurveyFoot: return GuiUsSurveyFeet.GetStyle(type);
                default: throw new NotSupportedException($"unknown system: {system}");
            }
        }

        public static UnitDisplayStyle GetAsciiExportStyle(DistanceUnitSystem system, UnitType type)
        {
            switch (system)
            {
                case DistanceUnitSystem.Metric: return AsciiExportMetric.GetStyle(type);
                case DistanceUnitSystem.InternationalFoot: return AsciiExportInternationalFeet.GetStyle(type);
                case DistanceUnitSystem.UsSurveyFoot: return AsciiExportUsSurveyFeet.GetStyle(type);
                default: throw new NotSupportedException($"unknown system: {system}");
            }
        }
    }

    public static class UnitsManager
    {
        private static bool _initialized;
        private static DistanceUnitSystem _system;

        public static DistanceUnitSystem DistanceUnitSystem
        {
            get
            {
                if (!_initialized)
                {
                    _system = WpfCoreSettings.Default.DistanceUnitSystem;
                    _initialized = true;
                }

                return _system;
            }
            set
            {
                _system = value; // Allows simple automatic updates
                WpfCoreSettings.Default.DistanceUnitSystem = value; // Remember user's choice
                _initialized = true;
                WeakLocalizationReferences.UpdateUnitSystem(value);
            }
        }

        public static UnitDisplayStyle GetDisplayStyle(this DistanceUnitSystem system, UnitType type) =>
            UnitDisplayStyleSystem.GetGuiStyle(system, type);

        public static UnitDisplayStyle GetAsciiExportStyle(this DistanceUnitSystem system, UnitType type = UnitType.Distance) =>
            UnitDisplayStyleSystem.GetAsciiExportStyle(system, type);
    }
}
