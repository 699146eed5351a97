using System.Text.Json.Serialization;

namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Images.Metadata
{
    /// <summary>
    /// https://www.mathworks.com/help/vision/ug/camera-calibration.html
    ///   Parameter Description
    ///   f Focal length in world units, typically expressed in millimeters. f is a two-element vector
    ///     [fx, fy], where fx = F * Sx, fy = F * Sy. F is the distance between the center of
    ///     projection and image plane, in world units. Sx and Sy are scale factors in the x and y
    ///     direction, respectively, in units of pixels per world unit. Sx and Sy can be determined
    ///     from the sensor specification of the camera.
    ///   c Principal point in pixels, specified as the two-element vector [cx, cy]. The optical center
    ///     is the projection of the focus of the lens onto the focal plane. The principal point is
    ///     usually at or near the center of the image, but not always.
    ///   alpha_c Skew coefficient defining the angle between the x and y pixel axes. Examine the image
    ///     for skewness, and if necessary, estimate the skew angle (in degrees) between the x- and
    ///     y-axes for the estimationParams object.
    /// </summary>
    public class DistortedPerspectiveCalibration
    {
        #region [ Properties ]

        /// <summary>
        /// Gets or sets the principal point of the calibration, expressed in pixel coordinates.
        /// </summary>
        public PrincipalPoint? PrincipalPointInPixels { get; set; }

        /// <summary>
        /// Gets or sets the focal length of the calibration, measured in pixel units.
        /// </summary>
        public FocalLength? FocalLengthInPixels { get; set; }

        /// <summary>
        /// Gets or sets the dimensions of a single pixel in meters.
        /// </summary>
        public PixelDimension? SinglePixelDimensionInMetres { get; set; }

        /// <summary>
        /// Gets or sets the radial distortion model parameters. Normally 3 coefficients are used: R1, R2, and R3 per the Brown-Conrady model.
        /// </summary>
        public RadialDistortion? RadialDistortion { get; set; }

        /// <summary>
        /// Gets or sets the tangential distortion model parameters. Normally 2 coefficients are used: T1 and T2 per the Brown-Conrady model.
        /// </summary>
        public TangentialDistortion? TangentialDistortion { get; set; }

        #endregion
    }
}
