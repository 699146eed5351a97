namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model.Constants
{
    /// <seealso href="https://help.agi.com/Connect/Content/Basics/DataType/EnumDistanceUnit.htm"/>
    public enum DistanceUnit
    {
        /// <summary>
        /// US SurveyFoot Distance Unit
        /// </summary>
        USSurveyFoot,
        /// <summary>
        /// US International Foot Distance Unit
        /// </summary>
        InternationalFoot,
        /// <summary>
        /// US Meter  Distance Unit
        /// </summary>
        Meter
    }
}
