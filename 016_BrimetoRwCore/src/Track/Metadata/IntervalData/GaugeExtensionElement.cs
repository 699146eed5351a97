/*
 * Holds the left and right gauge extension at the start and end of a chainage interval. Each value
 * is limited by VerifyRange to −0.1..0.1 and displayed ×1000 as millimetres. The element compares
 * and hashes by all four values plus the base, and formats a summary with a gradient per side. It
 * swaps sides and ends when the chainage direction reverses, and serializes through
 * TrackMetadataSerializer.SerializeGaugeExtensionElement.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core.Track.Metadata.Serialization;

namespace Brimeto.Rw.Core.Track.Metadata.IntervalData
{
    /// <summary>
    ///   Provdes functionality to create a gauge extension intervalling over a range in chainage of a route.
    /// </summary>
    public sealed class GaugeExtensionElement : IntervalMetadataItemBase, IEquatable<GaugeExtensionElement>
    {
		#region constructors

	    public GaugeExtensionElement(double localStartChainage, double localEndChainage, double startExtensionLeft, double startExtensionRight,
	        double endExtensionLeft, double endExtensionRight) : base(localStartChainage, localEndChainage)
	    {
	        // Every value is checked here, including values coming from Clone and from
	        // deserialization. Reversal only swaps values that already passed, so an instance
	        // never holds one outside the range.
	        StartExtensionLeft = VerifyRange(startExtensionLeft);
	        StartExtensionRight = VerifyRange(startExtensionRight);
            EndExtensionLeft = VerifyRange(endExtensionLeft);
	        EndExtensionRight = VerifyRange(endExtensionRight);
        }

	    #endregion

		#region properties

		public double StartExtensionLeft { get; private set; }
	    public double StartExtensionRight { get; private set; }
        public double EndExtensionLeft { get; private set; }
	    public double EndExtensionRight { get; private set; }

		/// <summary>
		/// These are exact zero tests: a side has an extension if either of its ends is non-zero.
		/// </summary>
		public bool HasLeftExtension => !StartExtensionLeft.Equals(0d) || !EndExtensionLeft.Equals(0d);
	    public bool HasRightExtension => !StartExtensionRight.Equals(0d) || !EndExtensionRight.Equals(0d);

		#endregion

		#region methods

	    public bool Equals(GaugeExtensionElement other)
	    {
	        return other != null && base.Equals(other) && StartExtensionLeft.Equals(other.StartExtensionLeft) &&
	               StartExtensionRight.Equals(other.StartExtensionRight) && EndExtensionLeft.Equals(other.EndExtensionLeft) &&
	               EndExtensionRight.Equals(other.EndExtensionRight);
	    }

	    #endregion

        #region public overrides

	    public override bool Equals(object obj)
	    {
	        return Equals(obj as GaugeExtensionElement);
	    }

	    public override int GetHashCode()
	    {
	        return (((((base.GetHashCode() * 397) ^ StartExtensionLeft.GetHashCode()) * 397) ^ StartExtensionRight.GetHashCode()) *
	                397 ^ EndExtensionLeft.GetHashCode()) * 397 ^ EndExtensionRight.GetHashCode();
	    }

	    public override string ToString()
	    {
	        var nfi = NumberFormatInfo.InvariantInfo;

	        double startLeftGauge = StartExtensionLeft;
            double startRightGauge = StartExtensionRight;
            double endLeftGauge = EndExtensionLeft;
            double endRightGauge = EndExtensionRight;
	        // Length is the divisor below, so a zero-length interval yields an infinite or NaN
	        // gradient rather than an exception. For example, 0.002 to 0.010 over 100 m to 140 m
	        // gives (0.008/40)×1000 = 0.2, shown as "2.0 : 10.0mm (+0.2‰)".
	        double length = LocalEndChainage - LocalStartChainage;
	        double gradientLeftGauge = (endLeftGauge - startLeftGauge)/length;
            double gradientRightGauge = (endRightGauge - startRightGauge)/length;

            // The +0.0;-0.0 format always prints a sign on the gradient.
            string leftGaugeStr = HasLeftExtension ? string.Format(nfi, "{0:F1} : {1:F1}mm ({2:+0.0;-0.0}‰)", startLeftGauge * 1000, endLeftGauge * 1000, gradientLeftGauge * 1000) : "none";
            string rightGaugeStr = HasRightExtension ? string.Format(nfi, "{0:F1} : {1:F1}mm ({2:+0.0;-0.0}‰)", startRightGauge * 1000, endRightGauge * 1000, gradientRightGauge * 1000) : "none";
	        return string.Format(CultureInfo.InvariantCulture, "Gauge Extension [{0,7:F3}m:{1,7:F3}m] L={2:F3}m << {3} | {4} >>", LocalStartChainage, LocalEndChainage, length, leftGaugeStr, rightGaugeStr);
	    }

	    #endregion

		#region helper methods

	    /// <summary>
	    /// The bounds are inclusive: −0.1 and 0.1 pass, while 0.15 throws with "invalid gauge
	    /// extension 150.0 mm".
	    /// </summary>
	    private static double VerifyRange(double x)
	    {
	        if (x < -0.1 || x > 0.1)
	        {
	            string msg = string.Format(NumberFormatInfo.InvariantInfo, "invalid gauge extension {0:F1} mm", x * 1000);
	            throw new ArgumentOutOfRangeException(nameof(x), msg);
	        }

			return x;
	    }

		#endregion

        #region protected overrides

	    /// <summary>
	    /// This is the same swap as for cant: the new start-left is the old end-right, the new
	    /// end-right is the old start-left, and likewise for the other pair.
	    /// </summary>
	    protected override void OnChainageDirectionReversed()
	    {
	        double tempStartExtensionLeft = StartExtensionLeft;
	        double tempStartExtensionRight = StartExtensionRight;
	        StartExtensionLeft = EndExtensionRight;
	        StartExtensionRight = EndExtensionLeft;

	        EndExtensionLeft = tempStartExtensionRight;
	        EndExtensionRight = tempStartExtensionLeft;
	    }

	    protected internal override byte[] ToBytes()
	    {
	        return TrackMetadataSerializer.SerializeGaugeExtensionElement(this);
        }
	    #endregion

	    /// <summary>
	    /// Rebuilds through the constructor, so the copied values pass VerifyRange again.
	    /// </summary>
	    internal override IntervalMetadataItemBase Clone()
	    {
	        return new GaugeExtensionElement(LocalStartChainage, LocalEndChainage, StartExtensionLeft, StartExtensionRight,
	            EndExtensionLeft, EndExtensionRight);
	    }
    }
}
