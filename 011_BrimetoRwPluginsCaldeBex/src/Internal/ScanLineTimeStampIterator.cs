/*
 * Turns one scan line's first-point time and fixed point spacing into per-point timestamps,
 * computed on demand as t0 + i·dt rather than stored; ScanLineTimeStamps hands out one of these
 * per line.
 */
namespace Brimeto.Rw.Plugins.CaldeBex.Internal
{
    /// <summary>
    /// Collection to access the scan timestamps of all points in a scanline word-wise.
    /// </summary>
    internal struct ScanLineTimeStampIterator
    {
        //Point0: X0 t0 Y0 Z0 reflectancy rgb
        //Point1: X0 t0 + dt Y0 Z0 reflectancy rgb
        readonly double _firstPointTimestamp;
        /// <summary>
        /// Both fields are set only in the constructor; a default instance has zero for both, so
        /// every index yields 0.
        /// </summary>
        readonly double _timeBetweenPoints;

        public ScanLineTimeStampIterator(double firstPointTimestamp, double timeBetweenPoints)
        {
            _firstPointTimestamp = firstPointTimestamp;
            _timeBetweenPoints = timeBetweenPoints;
        }

        /// <summary>
        /// There is no bounds check: any i, even a negative one or one past the line's end, gives
        /// an extrapolated value.
        /// </summary>
        public long this[int i]
        {
            get { return GetTimestampInMicroSeconds(i); }
        }

        /// <summary>
        /// See <see cref="GetTimestampInSeconds(int)"/> for details.
        /// </summary>
        public long GetTimestampInMicroSeconds(int i)
        {
            // Example: t0 = 1.5 s, dt = 0.000039999459 s and i = 1000 give 1.539999459 s;
            // multiplied by 1e6 that is 1539999.459, which rounds to the nearest microsecond,
            // 1539999.
            return (long)System.Math.Round(1e6 * GetTimestampInSeconds(i));
        }

        /// <summary>
        /// Returns the estimated timestamp in seconds for the i-th scanpoint.
        /// Timestamps from the *.tim file are accessible with precision of 6 places after the comma
        /// and there's no way to know the precision of the file. 
        /// In artificial algorithmic scans this par file value is shown to match up to 8 places after comma
        /// while the actual timestamps show only a precision of us.
        /// With micro seconds only, a lot more rounding errors happen.
        ///
        /// Example: timestamps in the *.tim file are
        /// -0.000000000000          xferSetting
        /// -0.000000000000          scanMode
        /// -0.000000000000          calPointTime
        /// -0.000000000000          panTime
        /// -0.000026705403          tiltTime
        /// 0.000039999459           timeBetweenPoints
        /// </summary>
        /// <returns>estimated timestamp in seconds</returns>
        double GetTimestampInSeconds(int i)
        {
            var secondsSinceFirstScanPoint = i * _timeBetweenPoints;
            return _firstPointTimestamp + secondsSinceFirstScanPoint;
        }

        public override string ToString()
        {
            // Shows t0 with six decimals and dt in full.
            return string.Format("t0={0:F6} dt={1}", _firstPointTimestamp, _timeBetweenPoints);
        }
    }
}
