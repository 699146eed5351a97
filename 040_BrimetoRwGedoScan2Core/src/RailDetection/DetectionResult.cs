/*
 * Pairs a track detection outcome with a confidence in [0, 1] and optional local track data. A
 * result is valid exactly when its issue is None. The rail coordinate accessors and ToString read
 * through the track data.
 */
using System;
using System.Globalization;
using Brimeto.Rw.GedoScan2.Core.RailDetection;

namespace Brimeto.Rw.GedoScan2.Core.RailDetection
{
    public class DetectionResult
    {
        public DetectionResult(LocalTrackData localTrackData, double confidence)
            : this(localTrackData, TrackDetectionIssue.None, confidence)
        { }

        /// <summary>
        /// Results created from an issue alone get a confidence of 0.
        /// </summary>
        public DetectionResult(LocalTrackData localTrackData, TrackDetectionIssue issue)
            : this(localTrackData, issue, 0.0)
        { }

        /// <param name="confidence">0.0 &lt;= confidence &lt;= 1.0</param>
        public DetectionResult(LocalTrackData localTrackData, TrackDetectionIssue issue, double confidence)
        {
            // Only values outside [0, 1] are rejected, so both 0.0 and 1.0 are accepted.
            if (confidence is < 0.0 or > 1.0)
            {
                throw new ArgumentOutOfRangeException(nameof(confidence), confidence,
                    $"Confidence {confidence} out of range [0,1]");
            }

            Issue = issue;
            Confidence = confidence;
            LocalTrackData = localTrackData;
        }

        public TrackDetectionIssue Issue { get; }

        /// <value>confidence 0.0 - 1.0</value>
        public double Confidence { get; }

        public LocalTrackData LocalTrackData { get; }

        /// <summary>
        /// With no track data, every rail coordinate reads as 0.0 instead of throwing.
        /// </summary>
        public double LeftRailX => LocalTrackData?.LeftRail.X ?? 0.0;

        public double LeftRailY => LocalTrackData?.LeftRail.Y ?? 0.0;

        public double LeftRailZ => LocalTrackData?.LeftRail.Z ?? 0.0;

        public double RightRailX => LocalTrackData?.RightRail.X ?? 0.0;

        public double RightRailY => LocalTrackData?.RightRail.Y ?? 0.0;

        public double RightRailZ => LocalTrackData?.RightRail.Z ?? 0.0;

        public bool IsValid => Issue == TrackDetectionIssue.None;

        public bool HasError => Issue != TrackDetectionIssue.None;

        public override string ToString()
        {
            var nfi = CultureInfo.InvariantCulture.NumberFormat;

            // Confidence uses the P format, which scales by 100, so 0.85 prints as 85.00 % in the
            // invariant culture.
            return HasError
                ? string.Format(nfi, "{0} ({1:P})", Issue, Confidence)
                : string.Format(nfi, "{0} ({1:P})", LocalTrackData, Confidence);
        }
    }
}
