namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Constants
{
    /// <summary>
    /// Projection of the camera that took an image.
    /// </summary>
    public enum CameraType
    {
        Perspective,
        Fisheye,
        Spherical
    }
}
