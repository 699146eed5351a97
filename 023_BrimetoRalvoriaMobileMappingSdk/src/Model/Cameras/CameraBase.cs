using Brimeto.Ralvoria.MobileMapping.Sdk.Model.Constants;

namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model.Cameras;
/// <summary>
/// Base payload for use in camera requests.
/// </summary>
public class CameraBase
{
    /// <summary>
    /// Name for the camera
    /// </summary>
    public string Name { get; set; } = null!;
    
    /// <summary>
    /// Indicates if camera is panoramic 
    /// </summary>
    public bool IsPanorama { get; set; }
    
    /// <summary>
    /// Offset of the camera from ground
    /// </summary>
    public double OffsetFromGround { get; set; }
}
