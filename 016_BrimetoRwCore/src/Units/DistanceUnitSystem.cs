/*
 * System of distance units; the other spellings are aliases.
 */
namespace Brimeto.Rw.Core.Units
{
    /// <summary>
    /// System of distance units; the other spellings are aliases
    /// </summary>
    public enum DistanceUnitSystem
    {
        Metric = 0,
        InternationalFeet,
        UsSurveyFeet,
        InternationalFoot = InternationalFeet,
        International = InternationalFeet,
        Imperial = InternationalFeet,
        UsImperial = InternationalFeet,
        UsStandardImperial = InternationalFeet,
        UsSurveyFoot = UsSurveyFeet,
        UsSurvey = UsSurveyFeet,
        US = UsSurveyFeet,
        US_Survey = UsSurveyFeet,
    }
}
