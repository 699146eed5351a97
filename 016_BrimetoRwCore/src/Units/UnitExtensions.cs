/*
 * Describes the Unit enum through switch tables: each unit's factor relative to the raw unit, its
 * printed symbol, whether it is an angle, and which distance system it belongs to. Convert and the
 * symbol parsers are built on these tables, and UnitDisplayStyle and Angle use them to format and
 * parse values, so a new unit must be added to each switch. Raw values are meters for distances
 * and radians for angles.
 */
using System;
using System.Collections.Generic;

namespace Brimeto.Rw.Core.Units {
    /// <summary>
    /// Holds extension functions to work with Unit enums
    /// </summary>
    public static class UnitExtensions {
        /// <summary>
        /// Returns the factor by which to multiply raw values to end up with numbers in the given unit
        /// </summary>
        public static double ConversionFactor(this Unit unit) {
            // Each factor is how many of the unit make one meter, or one radian for angles, so raw
            // * factor gives the display value: 2 m is 2000 mm and π rad is 180 degrees.
            switch ( unit ) {
                case Unit.Millimeter:
                    return 1000.0;
                case Unit.Centimeter:
                    return 100;
                case Unit.Meter:
                    return 1.0;
                case Unit.Kilometer:
                    return 0.001;
                case Unit.Foot:
                    return 3.280839895013123;
                case Unit.Inch:
                    return 39.37007874015748;
                case Unit.Yard:
                    return 1.0936132983377078;
                case Unit.Mile:
                    return 0.0006213711922373339;

                //survey feet
                case Unit.UsSurveyFoot:
                    return 3.2808333333333333;
                case Unit.UsSurveyInch:
                    return 39.37;
                case Unit.UsSurveyYard:
                    return 1.093611111111111;
                case Unit.UsSurveyMile:
                    return 0.0006213699494949494;

                case Unit.Rad:
                    return 1.0;
                case Unit.Degree:
                    return 180/Math.PI;
                case Unit.Gon:
                    return 200/Math.PI;
                default:
                    throw new NotSupportedException( "Factor for unit " + unit + " is not defined" );
            }
        }

        /// <summary>
        /// Returns the value in the given target unit
        /// </summary>
        public static double Convert(this double value, Unit valueUnit, Unit targetUnit) {
            // Angle and distance units cannot be mixed. Otherwise, dividing by the source factor
            // gives the raw value and multiplying by the target factor gives the result: 90
            // degrees to gon is 90 / (180/π) * (200/π) = 100.
            if ( valueUnit.IsAngle() != targetUnit.IsAngle() ) throw new ArgumentException( $"Cannot convert from {valueUnit} to {targetUnit} (angle vs distance)" );
            return value/valueUnit.ConversionFactor()*targetUnit.ConversionFactor();
        }

        /// <summary>
        /// Returns the print symbol for the given unit, i.e. "mm" for Millimeter
        /// </summary>
        public static string Symbol(this Unit unit) {
            // Inch, yard and mile use the same symbols in the international and US survey systems,
            // so the symbol alone does not tell those units apart; only the two feet have distinct
            // symbols.
            switch ( unit ) {
                case Unit.Millimeter:
                    return "mm";
                case Unit.Centimeter:
                    return "cm";
                case Unit.Meter:
                    return "m";
                case Unit.Kilometer:
                    return "km";
                
                case Unit.Foot:
                    return "ift";
                case Unit.UsSurveyFoot:
                    return "sft";
                case Unit.Inch:
                case Unit.UsSurveyInch:
                    return "in";
                case Unit.Yard:
                case Unit.UsSurveyYard:
                    return "yd";
                case Unit.Mile:
                case Unit.UsSurveyMile:
                    return "mi";

                case Unit.Rad:
                    return "rad";
                case Unit.Degree:
                    return "°";
                case Unit.Gon:
                    return "gon";

                default:
                    throw new NotSupportedException( "Symbol for unit " + unit + " is not defined" );
            }
        }

        /// <summary>
        /// Only Rad, Degree and Gon count as angles; every other value, including an undefined enum
        /// value, counts as a distance.
        /// </summary>
        public static bool IsAngle(this Unit unit) => unit == Unit.Rad || unit == Unit.Degree || unit == Unit.Gon;

        public static bool IsDistance(this Unit unit) => ! IsAngle( unit );

        /// <summary>
        /// Angle units and anything not listed fall into Metric.
        /// </summary>
        public static DistanceUnitSystem GetDistanceSystem(this Unit unit) {
            switch ( unit ) {
                case Unit.Foot:
                case Unit.Inch:
                case Unit.Yard:
                case Unit.Mile:
                    return DistanceUnitSystem.InternationalFeet;
                case Unit.UsSurveyFoot:
                case Unit.UsSurveyInch:
                case Unit.UsSurveyYard:
                case Unit.UsSurveyMile:
                    return DistanceUnitSystem.UsSurveyFeet;
                default:
                    return DistanceUnitSystem.Metric;
            }
        }

        /// <summary>
        /// Returns a new array on each call, in the order used to build the parse regexes.
        /// </summary>
        public static IEnumerable<Unit> DistanceUnits(this DistanceUnitSystem system) {
            switch ( system ) {
                case DistanceUnitSystem.Metric:
                    return new[] { Unit.Millimeter, Unit.Centimeter, Unit.Meter, Unit.Kilometer };
                case DistanceUnitSystem.InternationalFeet:
                    return new[] { Unit.Foot, Unit.Inch, Unit.Yard, Unit.Mile };
                case DistanceUnitSystem.UsSurveyFeet:
                    return new[] { Unit.UsSurveyFoot, Unit.UsSurveyInch, Unit.UsSurveyYard, Unit.UsSurveyMile };
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        // -- angles --
        public static Unit[] Angles => new[] { Unit.Rad, Unit.Degree, Unit.Gon };

        /// <summary>
        /// Looks for an exact, case-sensitive symbol match within this one system only, which keeps
        /// the shared "in", "yd" and "mi" unambiguous. A bare "ft" is then accepted for either feet
        /// system, and anything else throws ArgumentException.
        /// </summary>
        public static Unit ParseSymbol(this DistanceUnitSystem system, string unitSymbol) {
            foreach ( Unit currUnit in system.DistanceUnits() ) if ( string.Equals( currUnit.Symbol(), unitSymbol ) ) return currUnit;

            if ( string.Equals( unitSymbol, "ft" ) ) {
                if ( system == DistanceUnitSystem.InternationalFeet ) return Unit.Foot;
                if ( system == DistanceUnitSystem.UsSurveyFeet ) return Unit.UsSurveyFoot;
            }

            throw new ArgumentException("Unknown unit symbol '" + unitSymbol + "' in " + system);
        }

        /// <summary>
        /// Exact, case-sensitive match against rad, ° and gon; an unknown symbol throws rather than
        /// returning a default.
        /// </summary>
        public static Unit ParseAngleSymbol(string unitSymbol) {
            foreach ( Unit currUnit in Angles ) if ( string.Equals( currUnit.Symbol(), unitSymbol ) ) return currUnit;
            throw new ArgumentException( "Unknown angle unit symbol '" + unitSymbol + "'" );
        }
    }
}
