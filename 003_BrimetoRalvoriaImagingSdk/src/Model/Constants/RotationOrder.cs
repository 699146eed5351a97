namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Constants
{
    /// <summary>
    /// Order of the yaw (Y), pitch (P) and roll (R) rotations.
    /// </summary>
    public enum RotationOrder
    {
        Y_P_R,
        Y_R_P,
        R_P_Y,
        P_R_Y
    }
}
