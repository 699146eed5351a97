namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model.Constants
{
    /// <seealso href="https://help.agi.com/Connect/Content/Basics/DataType/EnumRotationOrder.htm"/>
    public enum RotationOrder
    {
        /// <summary>
        /// Rotation Yaw - Pitch - Roll
        /// </summary>
        Y_P_R,
        /// <summary>
        /// Rotation Yaw - Roll - Pitch
        /// </summary>
        Y_R_P,
        /// <summary>
        /// Rotation Roll - Pitch- Yaw
        /// </summary>
        R_P_Y,
        /// <summary>
        /// Rotation Pitch - Roll - Yaw
        /// </summary>
        P_R_Y
    }
}
