/*
 * Handedness of a coordinate system: left-handed or right-handed.
 */
namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Constants
{
    public enum AxisOrientation
    {
        LeftHanded,
        RightHanded
    }
}
