namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model.Cameras;

/// <summary>
/// Configuration for creating a camera.
/// </summary>
public class CreateCamera : CameraBase
{
    /// <summary>
    /// CoordinateSystem
    /// </summary>
    public CoordinateSystem? CoordinateSystem { get; set; }
    
    /// <summary>
    /// OrientationSystem
    /// </summary>
    public OrientationSystem? OrientationSystem { get; set; }
}
