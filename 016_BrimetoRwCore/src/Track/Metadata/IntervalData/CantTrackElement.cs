/*
 * Holds the left and right cant at the start and end of a chainage interval, plus a ramp type.
 * From these it derives which side is canted at each end and whether each rail has a cant
 * signature. It compares and hashes by every value and renders a millimetre summary. When the
 * chainage direction reverses it swaps ends and sides, and it serializes through
 * TrackMetadataSerializer.SerializeCantElement.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core.Track.Metadata.Serialization;

namespace Brimeto.Rw.Core.Track.Metadata.IntervalData
{
	/// <summary>
	/// A cant track element on the route, which is applicable to specific chainage range
	/// in the route. If the track is canted, this is specified by a pair of offset points. 
	/// One for the left rail and one for the right rail, as well as the cant ramp type for 
	/// this element. Several cant elements can be fused to get a cant track element extending 
	/// over several chainage intervals.
	/// </summary>
	public sealed class CantTrackElement : IntervalMetadataItemBase, IEquatable<CantTrackElement>
	{
		public CantTrackElement(double localStartChainage, double localEndChainage, double startCantLeft, double startCantRight,
							CantTrackElementRampType rampType, double endCantLeft, double endCantRight)
			: base(localStartChainage, localEndChainage)
		{
			StartCantLeft = startCantLeft;
			StartCantRight = startCantRight;
			RampType = rampType;
			EndCantLeft = endCantLeft;
			EndCantRight = endCantRight;
		}

		#region public properties

		public double StartCantLeft { get; private set; }
		public double StartCantRight { get; private set; }

		/// <summary>
		/// Start cant is Both whenever both start values are non-zero, even if they are equal.
		/// Otherwise the larger value decides. For example, left 0.05 with right 0 gives Left, left
		/// −0.02 with right 0 gives Right (since −0.02 &lt; 0), and two zeros give None. Zero is
		/// tested exactly, so a leftover such as 1e-12 counts as canted.
		/// </summary>
		public CantSide StartCantedSide
		{
			get
			{
				if (!StartCantLeft.Equals(0d) && !StartCantRight.Equals(0d))
				{
					return CantSide.Both;
				}

				if (StartCantLeft > StartCantRight)
				{
					return CantSide.Left;
				}

				return StartCantLeft < StartCantRight ? CantSide.Right : CantSide.None;
			}
		}

		public CantTrackElementRampType RampType { get; }

		public double EndCantLeft { get; private set; }
		public double EndCantRight { get; private set; }
		/// <summary>
		/// Applies the same rules as StartCantedSide to the end values.
		/// </summary>
		public CantSide EndCantedSide
		{
			get
			{
				if (!EndCantLeft.Equals(0d) && !EndCantRight.Equals(0d))
				{
					return CantSide.Both;
				}

				if (EndCantLeft > EndCantRight)
				{
					return CantSide.Left;
				}

				return EndCantLeft < EndCantRight ? CantSide.Right : CantSide.None;
			}
		}

		#endregion

		#region public interface

		/// <summary>
		/// Indicates whether the left track/rail has a cant signature. A track with a peak-cant will 
		/// have a 0 along the chainage range, but still the track is canted.
		/// </summary>
		/// <returns>True if the left track has a cant signature.</returns>
		public bool IsLeftSideCanted()
		{
			// Bloss1 and SShape ramps count as canted on this side whatever the stored values, so
			// IsCantedOnBothSides is always true for them.
			if (RampType == CantTrackElementRampType.Bloss1 || RampType == CantTrackElementRampType.SShape)
			{
				return true;
			}
			// For any other ramp type, a non-zero value at either end is enough.
			return !StartCantLeft.Equals(0d) || !EndCantLeft.Equals(0d);
		}

		/// <summary>
		/// Indicates whether the right track/rail has a cant signature. A track with a peak-cant will 
		/// have a 0 along the chainage range, but still the track is canted.
		/// </summary>
		/// <returns>True if the right track has a cant signature.</returns>
		public bool IsRightSideCanted()
		{
			if (RampType == CantTrackElementRampType.Bloss1 || RampType == CantTrackElementRampType.SShape)
			{
				return true;
			}
			return !StartCantRight.Equals(0d) || !EndCantRight.Equals(0d);
		}

		/// <summary>
		/// Indicates whether the tracks/rails are canted on both sides of the track. 
		/// A track with a peak-cant will have a 0 along the chainage range, but still 
		/// the tracks are canted.
		/// </summary>
		/// <returns>True if the tracks have a cant signature on each side.</returns>
		public bool IsCantedOnBothSides()
		{
			return IsLeftSideCanted() && IsRightSideCanted();
		}

		public bool Equals(CantTrackElement other)
		{
			// The base comparison runs first, and all doubles are compared exactly.
			if (other == null || !base.Equals(other) || RampType != other.RampType)
			{
				return false;
			}

			if (!StartCantLeft.Equals(other.StartCantLeft) || !StartCantRight.Equals(other.StartCantRight))
			{
				return false;
			}

			return EndCantLeft.Equals(other.EndCantLeft) && EndCantRight.Equals(other.EndCantRight);
		}

		#endregion

		#region public overrides

		public override bool Equals(object obj)
		{
			return Equals(obj as CantTrackElement);
		}

		public override int GetHashCode()
		{
			// Combines the base hash with every field that Equals compares, so equal elements hash
			// equally.
			return (((((base.GetHashCode() * 397) ^ StartCantLeft.GetHashCode()) * 397 ^ StartCantRight.GetHashCode()) * 397 ^
					(int)RampType) * 397 ^ EndCantLeft.GetHashCode()) * 397 ^ EndCantRight.GetHashCode();
		}

		public override string ToString()
		{
			string cantSummary;
			if (IsCantedOnBothSides())
			{
				// Each rail gets ↗ when cant rises from start to end, ↘ when it falls and ~ when
				// it is unchanged. Values are multiplied by 1000 to print millimetres.
				char leftRailCantIncOrDec = StartCantLeft < EndCantLeft ? '↗' : (StartCantLeft > EndCantLeft ? '↘' : '~');
				char rightRailCantIncOrDec = StartCantRight < EndCantRight ? '↗' : (StartCantRight > EndCantRight ? '↘' : '~');
				cantSummary = string.Format(CultureInfo.InvariantCulture, "{0} L({1:F1}:{2:F1}mm) BOTH ({3:F1}:{4:F1}mm) R {5}",
					leftRailCantIncOrDec, StartCantLeft * 1000, EndCantLeft * 1000, StartCantRight * 1000, EndCantRight * 1000, rightRailCantIncOrDec);

			}
			else
			{
				// When one side or no side is canted, only the start values are summarised. An
				// element that is flat at the start but canted on one side at the end shows "_
				// (none) _".
				switch (StartCantedSide)
				{
					case CantSide.None:
						cantSummary = "_ (none) _";
						break;
					case CantSide.Left:
						cantSummary = string.Format(CultureInfo.InvariantCulture, "^ L +{0:F1}mm _", StartCantLeft * 1000);
						break;
					case CantSide.Right:
						cantSummary = string.Format(CultureInfo.InvariantCulture, "_ R +{0:F1}mm ^", StartCantRight * 1000);
						break;
					// This is reached only for a CantSide value other than None, Left or Right.
					// Both cannot arrive here, because two non-zero start values already make
					// IsCantedOnBothSides true.
					default:
						cantSummary = StartCantedSide.ToString();
						break;
				}
			}
			return string.Format(CultureInfo.InvariantCulture, "Cant [{0,7:F3}m:{1,7:F3}] {2}  {3}",
								 LocalStartChainage, LocalEndChainage, RampType, cantSummary);
		}

		#endregion

		#region protected overrides

		/// <summary>
		/// Reversing swaps start with end and left with right at the same time. For example, start
		/// L 0.1/R 0 and end L 0/R 0.05 become start L 0.05/R 0 and end L 0/R 0.1. The temporaries
		/// hold the start values before they are overwritten. RampType is left unchanged.
		/// </summary>
		protected override void OnChainageDirectionReversed()
		{
			double tempStartCantLeft = StartCantLeft;
			double tempStartCantRight = StartCantRight;
			StartCantLeft = EndCantRight;
			StartCantRight = EndCantLeft;

			EndCantLeft = tempStartCantRight;
			EndCantRight = tempStartCantLeft;
		}

		protected internal override byte[] ToBytes()
		{
			return TrackMetadataSerializer.SerializeCantElement(this);
		}

		#endregion

		/// <summary>
		/// Builds a new instance with identical values, including the current ramp type.
		/// </summary>
		internal override IntervalMetadataItemBase Clone()
		{
			return new CantTrackElement(LocalStartChainage, LocalEndChainage, StartCantLeft, StartCantRight, RampType, EndCantLeft, EndCantRight);
		}
	}
}
