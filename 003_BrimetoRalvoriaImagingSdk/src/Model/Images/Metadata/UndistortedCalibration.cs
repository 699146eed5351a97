namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Images.Metadata
{
    /// <summary>
    /// Pinhole camera model of an image without lens distortion.
    /// </summary>
    public class UndistortedCalibration
    {
        /// <summary>
        /// Gets or sets the principal point of the calibration, expressed in pixel coordinates.
        /// </summary>
        public PrincipalPoint? PrincipalPointInPixels { get; set; }

        /// <summary>
        /// Gets or sets the focal length of the calibration, measured in pixel units.
        /// </summary>
        public FocalLength? FocalLengthInPixels { get; set; }
    }
}
