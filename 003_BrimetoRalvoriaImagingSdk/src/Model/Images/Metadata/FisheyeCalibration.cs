using System.Text.Json.Serialization;

namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Images.Metadata
{
    /// <summary>
    ///   Parameter Description
    ///   f Focal length in pixels, typically expressed in millimeters. f is a two-element vector [fx, fy] where fx = F * Sx,
    ///     fy = F * Sy. F is the distance between the center of projection and the image plane, in world units. Sx and
    ///     Sy are scale factors in the x and y direction, respectively, in units of pixels per world unit. 
    ///   c Principal point in pixels, specified as the two-element vector [cx, cy]. The optical center is the projection of the
    ///     focus of the lens onto the focal plane. The principal point is usually at or near the center of the image. 
    ///   a Affine deformation parameters to correct for imaging element non-ortogonality, sensor misalignments, etc.
    /// </summary>
    // https://www.mathworks.com/help/vision/ug/fisheye-calibration-basics.html
    public class FisheyeCalibration
    {
        /// <summary>
        /// Gets or sets the principal point of the calibration, expressed as pixel coordinates in the image plane.
        /// </summary>
        public PrincipalPoint? PrincipalPointInPixels { get; set; }
        /// <summary>
        /// Gets or sets the focal length of the fisheye lens, measured in pixels.
        /// </summary>
        public FocalLength? FocalLengthInPixels { get; set; }
        /// <summary>
        /// Gets or sets the affine deformation applied to compensate for imaging element non-orthogonality, sensor misalignments, etc.
        /// </summary>
        public AffineDeformation? AffineDeformation { get; set; }
    }
}
