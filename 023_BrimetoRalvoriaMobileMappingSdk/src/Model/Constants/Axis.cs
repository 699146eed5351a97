namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model.Constants
{
    /// <seealso href="https://help.agi.com/Connect/Content/Basics/DataType/EnumAxis.htm"/>
    public enum Axis
    {
        /// <summary>
        /// Axis value for X
        /// </summary>
        X,
        /// <summary>
        /// Axis value for Y
        /// </summary>
        Y,
        /// <summary>
        /// Axis value for Z
        /// </summary>
        Z,
        /// <summary>
        /// Axis value for minus X
        /// </summary>
        NegX,
        /// <summary>
        /// Axis value for minus Y
        /// </summary>
        NegY,
        /// <summary>
        /// Axis value for minus Z
        /// </summary>
        NegZ
    }
}
