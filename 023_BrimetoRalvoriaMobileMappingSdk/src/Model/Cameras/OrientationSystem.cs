using Brimeto.Ralvoria.MobileMapping.Sdk.Model.Constants;

namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model.Cameras;

/// <summary>
/// Configuration for specifying a positioning system of a camera system.
/// </summary>
public class OrientationSystem
{
    /// <summary>
    /// Direction of the positive axis for up.
    /// </summary>
    public Axis UpAxis { get; set; }
    
    /// <summary>
    /// Direction of the positive axis for forward.
    /// </summary>
    public Axis ForwardAxis { get; set; }

    /// <summary>
    /// Handedness of the axis.
    /// </summary>
    public AxisOrientation Handedness { get; set; }

    /// <summary>
    /// Order of rotation around axes.
    ///	https://mathworld.wolfram.com/EulerAngles.html
    /// </summary>
    public RotationOrder RotationOrder { get; set; }
}
