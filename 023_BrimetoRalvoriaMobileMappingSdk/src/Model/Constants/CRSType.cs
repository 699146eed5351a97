namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model.Constants
{
    /// <seealso href="https://help.agi.com/Connect/Content/Basics/DataType/EnumCRSType.htm"/>
    public enum CRSType
    {
        /// <summary>
        /// type of Coordinate System = Geographic
        /// </summary>
        Geographic,
        /// <summary>
        /// type of Coordinate System = ECEF
        /// </summary>
        ECEF,
        /// <summary>
        /// type of Coordinate System = Projected
        /// </summary>
        Projected,
        /// <summary>
        /// type of Coordinate System =  RELATIVE
        /// </summary>
        Relative
    }
}
