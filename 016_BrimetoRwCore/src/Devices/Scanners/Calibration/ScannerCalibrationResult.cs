/*
 * Holds the result states of a scanner calibration and the warning and error thresholds that its
 * checks compare against.
 */
namespace Brimeto.Rw.Core.Devices.Scanners.Calibration
{
	public enum ScannerCalibrationResult
	{
        /// <summary>
        /// As the first member, NotCalculated is 0 and so is the default value of the enum.
        /// </summary>
        NotCalculated,
		Valid,
		NotEnoughReferencePoints,
		HeteregenousReferencePointCount
	}

    public static class ScannerCalibrationThresholds
    {
        public const double TrackMaxLengthWarning = 15.0;

        /// <summary>
        /// In each of the track deviation pairs here, the error limit lies above the warning limit;
        /// for example, Dq warns at 0.004 and errors at 0.005.
        /// </summary>
        public const double TrackMaxDqWarning = 0.004;
        public const double TrackMaxDqError = 0.005;

        public const double TrackMaxDhWarning = 0.003;
        public const double TrackMaxDhError = 0.005;

        public const double TrackMaxDeltaCantWarning = 0.003;
        public const double TrackMaxDeltaCantError = 0.005;

        public const double TrackMaxDeltaGaugeWarning = 0.003;
        public const double TrackMaxDeltaGaugeError = 0.005;

        public const double SpheresHeightVariationWarning = 0.5;
        public const double SpheresHeightVariationError = 0.25;

        /// <summary>
        /// For sphere distance, a distance of 8 passes the warning limit of 7 but stays under the
        /// error limit of 9.
        /// </summary>
        public const double SpheresDistanceMaxWarning = 7;
        public const double SpheresDistanceMaxError = 9;

        public const double SpheresDistanceVariationWarning = 0.5;
        public const double SpheresDistanceVariationError = 0.25;

        public const double TrackPointDistancesWarning = 6;
        public const double TrackPointDistancesError = 10;

        public const double ResidualWarning = 0.005;
        public const double ResidualWarningStation = 0.01;

        public const double ResidualError = 0.01;
    }
}
