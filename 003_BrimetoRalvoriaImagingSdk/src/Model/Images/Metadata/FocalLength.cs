namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Images.Metadata;

public class FocalLength
{
    /// <summary>
    /// X-axis focal length in pixels.
    /// </summary>
    public double X { get; set; }

    /// <summary>
    /// Y-axis focal length in pixels.
    /// </summary>
    public double Y { get; set; }
}
