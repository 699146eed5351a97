using Brimeto.Ralvoria.Imaging.Sdk.Model.Constants;

namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Images;
public class ImageQueryOptions
{
    public RotationMode RotationMode { get; set; }
    public Axis? TargetUpAxis { get; set; }
    public Axis? TargetForwardAxis { get; set; }
    public AxisOrientation? TargetHandedness { get; set; }
    public RotationOrder? TargetRotationOrder { get; set; }

    /// <summary>
    /// Determines whether to include the image URLs in the response.
    /// </summary>
    public bool GetImageUrls { get; set; }

    /// <summary>
    /// Determines whether to include the tileset URLs in the response.
    /// </summary>
    public bool GetTilesetUrls { get; set; }
}
