namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model.Constants
{
    /// <seealso href="https://help.agi.com/Connect/Content/Basics/DataType/EnumAxisOrientation.htm"/>
    public enum AxisOrientation
    {
        /// <summary>
        /// Coordinate System Axis Orientation Left Handed
        /// </summary>
        LeftHanded,
        /// <summary>
        /// Coordinate System Axis Orientation Right Handed
        /// </summary>
        RightHanded
    }
}
