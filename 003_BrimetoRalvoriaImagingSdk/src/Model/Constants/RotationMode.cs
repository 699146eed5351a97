namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Constants
{
    /// <summary>
    /// How the service returns the orientation of images.
    /// </summary>
    public enum RotationMode
    {
        /// <summary>
        /// As stored.
        /// </summary>
        None,
        /// <summary>
        /// Rotated into the target axes, handedness and rotation order of the query.
        /// </summary>
        Target
    }
}
