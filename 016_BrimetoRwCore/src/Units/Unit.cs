/*
 * Units of distances and angles; the spelled-out variants are aliases of one unit.
 */
namespace Brimeto.Rw.Core.Units
{
    /// <summary>
    /// Units of distances and angles; the spelled-out variants are aliases of one unit
    /// </summary>
    public enum Unit
    {
        Meter = 0,
        Millimeter,
        Centimeter,
        Kilometer,
        Foot,
        Inch,
        Yard,
        Mile,
        UsSurveyFoot,
        UsSurveyInch,
        UsSurveyYard,
        UsSurveyMile,
        Rad,
        Degree,
        Gon,
        None = -1,
        M = Meter,
        Meters = Meter,
        Metre = Meter,
        METRE = Meter,
        Millimeters = Millimeter,
        FromMillimeter = Millimeter,
        Centimeters = Centimeter,
        CM = Centimeter,
        Km = Kilometer,
        Kilometers = Kilometer,
        InternationalFoot = Foot,
        Ft = Foot,
        Feet = Foot,
        InternationalInch = Inch,
        Inches = Inch,
        InternationalMile = Mile,
        USFoot = UsSurveyFoot,
        USSurvey_FT = UsSurveyFoot,
        UsSurveyFeet = UsSurveyFoot,
        USInch = UsSurveyInch,
        USSurvey_IN = UsSurveyInch,
        UsSurveyInches = UsSurveyInch,
        USMile = UsSurveyMile,
        Radians = Rad,
        Degrees = Degree,
        Deg = Degree,
        Grade = Gon,
    }
}
