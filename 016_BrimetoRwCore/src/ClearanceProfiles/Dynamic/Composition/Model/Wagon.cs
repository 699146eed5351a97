/*
 * Models one wagon as up to two bogies set at given distances from its ends, and places it in 3D
 * on a LocalBSplineTrack. A wagon with both bogies is placed by its rear axle chainage. Push then
 * chains the following wagons forward, each anchored on the previous wagon's front connection
 * point, and Pull hangs a leading pull-only wagon behind the wagon after it. After every placement
 * an Update method recomputes the three axes and both connection points, and the next Push or Pull
 * reads them, so a wagon must be placed before it can push or pull. Chainage guesses are linear
 * sums of offsets and are handed to the bogie calls together with the search radius.
 */
using System;
using System.Text;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Wagon3D;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model
{
	public sealed class Wagon
	{
		/// <summary>
		/// Stable has both bogies. PushOnly has no rear bogie and is moved only by its
		/// predecessor's Push. PullOnly has no front bogie and is moved only by its successor's
		/// Pull.
		/// </summary>
		public enum Type : Byte
		{
			Stable,
			PushOnly,
			PullOnly
		}

		/// <summary>
		/// Builds a symmetric wagon from two separate Bogie instances of the same BogieLength, each
		/// placed Throw from its wagon end.
		/// </summary>
		public Wagon(Wagon3DParameters w3dp)
			: this(w3dp.WagonLength,
					new Bogie(w3dp.BogieLength), w3dp.Throw,
					new Bogie(w3dp.BogieLength), w3dp.Throw)
		{
		}

		public Wagon(double length,
					Bogie rear, double rearOffset,
					Bogie front, double frontOffset)
		{
			// At most one bogie may be missing, and the side that is missing decides WagonType
			// further down.
			if(rear == null && front == null)
			{
				throw new ArgumentException("both bogies null");
			}

			// The length must be finite and at least 1, and both offsets must be finite and
			// non-negative, so NaN, infinity and negative values throw before any property is set.
			if(Double.IsNaN(length)
				|| Double.IsInfinity(length)
				|| length < 1.0)
			{
				throw new ArgumentOutOfRangeException("length", "invalid length " + length);
			}

			if(Double.IsNaN(rearOffset)
				|| Double.IsInfinity(rearOffset)
				|| rearOffset < 0.0)
			{
				throw new ArgumentOutOfRangeException("rearOffset", "invalid rearOffset " + rearOffset);
			}

			if(Double.IsNaN(frontOffset)
				|| Double.IsInfinity(frontOffset)
				|| frontOffset < 0.0)
			{
				throw new ArgumentOutOfRangeException("frontOffset", "invalid frontOffset " + frontOffset);
			}

			this.RearBogie = rear;
			if(rear != null)
			{
				// The rear offset plus the bogie's FrontAxleOffset must stay within the rear half;
				// for example, length 20 with rearOffset 8 allows a FrontAxleOffset of up to 2.
				if(rearOffset + rear.FrontAxleOffset > length / 2.0)
				{
					throw new ArgumentException("rear bogie goes beyond wagon middle", "rear");
				}

				this.RearOffset = rearOffset;
				// A pivot nearer the wagon end than the bogie's own RearAxleOffset marks a bogie
				// shared with the neighbour. Push, Pull and the validity checks demand matching
				// flags on both sides of a coupling.
				this.RearIsSharedJacobsBogie = (rearOffset < rear.RearAxleOffset);
			}
			else
			{
				// With no rear bogie the offset is 0, so the InnerJointDistance + RearOffset used
				// in PushFrontBogieBy spans from the rear end to the front pivot.
				this.RearOffset = 0.0;
				this.RearIsSharedJacobsBogie = false;
			}

			this.FrontBogie = front;
			if(front != null)
			{
				if(frontOffset + front.RearAxleOffset > length / 2.0)
				{
					throw new ArgumentException("front bogie goes beyond wagon middle", "front");
				}

				this.FrontOffset = frontOffset;
				this.FrontIsSharedJacobsBogie = (frontOffset < front.FrontAxleOffset);
			}
			else
			{
				// With no front bogie the offset is 0, so InnerJointDistance reaches the front
				// end, which is the radius Pull uses for a pull-only wagon.
				this.FrontOffset = 0.0;
				this.FrontIsSharedJacobsBogie = false;
			}

			this.WagonType = front == null ? Type.PullOnly
					: rear == null ? Type.PushOnly
					: Type.Stable;

			this.Length = length;
			// This is the span between the two pivots, for example 26.4 - 4.6 - 4.6 = 17.2. When a
			// bogie is missing, the span runs to that wagon end instead.
			this.InnerJointDistance = length - RearOffset - FrontOffset;

			// These values stay Undefined until a placement method has run one of the Update
			// methods.
			RearConnectionPoint = Point3D.Undefined;
			FrontConnectionPoint = Point3D.Undefined;

			DirectionForward = Vector3D.Undefined;
			DirectionRight = Vector3D.Undefined;
			DirectionUp = Vector3D.Undefined;
		}

		// data

		public double Length { get; }

		public double InnerJointDistance { get; }

		public Type WagonType { get; }

		public Bogie RearBogie { get; }

		public double RearOffset { get; }

		public bool RearIsSharedJacobsBogie { get; }

		public Bogie FrontBogie { get; }

		public double FrontOffset { get; }

		public bool FrontIsSharedJacobsBogie { get; }


		public bool IsStable { get => WagonType == Type.Stable; }

		public bool IsPushOnly { get => WagonType == Type.PushOnly; }

		public bool IsPullOnly { get => WagonType == Type.PullOnly; }


		/// <summary>
		/// Coupling points at the two wagon ends in 3D, written only by the Update methods.
		/// </summary>
		public Point3D RearConnectionPoint { get; private set; }

		public Point3D FrontConnectionPoint { get; private set; }


		/// <summary>
		/// Axis1, Axis2 and Axis3 of the CoordinateSystem3D built from the pivot chord and the mean
		/// inclination.
		/// </summary>
		public Vector3D DirectionRight { get; private set; }

		public Vector3D DirectionForward { get; private set; }

		public Vector3D DirectionUp { get; private set; }

		// moving

		/// <summary>
		/// Setzt die Position des Wagens anhand der restlichen Daten und der gegebenen
		/// rearLocalChainage.
		/// </summary>
		/// <returns>true wenn der Wagen auf den lokalen Streckenausschnitt passt.</returns>
		public bool SetRearAxleToLocalChainage(double rearLocalChainage, LocalBSplineTrack localTrack)
		{
			if(localTrack == null)
			{
				throw new ArgumentNullException();
			}
			// Only a wagon with both bogies can be placed on its own; the others are placed
			// through Push or Pull.
			if(!IsStable)
			{
				throw new InvalidOperationException("instable wagon with one bogie cannot move on its own but depends on a connected wagon");
			}

			Bogie rear = this.RearBogie;
			Bogie front = this.FrontBogie;
			// These infos come from the previous placement and are null if the wagon was never
			// placed; they decide how the front chainage is guessed.
			ILocalTrackInfo rearInfo = rear.RearAxleInfo;
			ILocalTrackInfo frontInfo = front.RearAxleInfo;
			double dist = this.InnerJointDistance;
			// *ugly*
			double frontChainage;
			// If both bogies were placed before, the front guess moves by the same amount as the
			// rear. For example, rear station 100 moving to 102.5 moves a front station of 117 to
			// 119.5.
			if(rearInfo != null && frontInfo != null && !this.RearIsSharedJacobsBogie)
			{
				double diffChainage = rearLocalChainage - rearInfo.LocalStation;
				frontChainage = frontInfo.LocalStation + diffChainage;
			}
			else
			{
				// Otherwise the guess is summed along the wagon: rear axle 100 + RearAxleOffset
				// 1.25 + 17.2 - front RearAxleOffset 1.25 gives 117.2.
				var restRear = rear.RearAxleOffset + dist;
				var restFront = front.RearAxleOffset;
				frontChainage = rearLocalChainage + restRear - restFront;
			}
			// The non-short-circuit & always places the front bogie, even when the rear one
			// reports false. The front bogie is searched at radius InnerJointDistance around the
			// rear CenterPin that was just set.
			bool accepted = rear.SetRearAxleToLocalChainage(localTrack, rearLocalChainage)
								& front.PushBogieToRadius(localTrack, rear.CenterPin, dist, frontChainage);

			// The geometry is refreshed even when the placement is not accepted, so the wagon
			// keeps the extrapolated position.
			UpdateWagonGeometryFromBogies();

			return accepted;
		}

		public bool Push(Wagon nextWagon, LocalBSplineTrack localTrack)
		{
			if(localTrack == null || nextWagon == null)
			{
				throw new ArgumentNullException();
			}
			if(!IsStable)
			{
				throw new InvalidOperationException("this wagon is not stable (cannot push another one)");
			}
			// A placed front bogie is taken as proof that FrontConnectionPoint has been computed.
			if(FrontBogie.FrontAxleInfo == null)
			{
				throw new InvalidOperationException("this wagon is not placed on the track, yet");
			}
			if(FrontIsSharedJacobsBogie != nextWagon.RearIsSharedJacobsBogie)
			{
				throw new InvalidOperationException(
							String.Format("Jacobs bogie definitions don't match, this front bogie is {0}, but next rear bogie is {1}",
								FrontIsSharedJacobsBogie ? "Jacobsbogie" : "not shared",
								nextWagon.RearIsSharedJacobsBogie ? "Jacobsbogie" : "not shared"));
			}

			// A stable next wagon that shares a Jacobs bogie with this one moves only its front
			// bogie, because its rear end rests on this wagon's coupling; otherwise both of its
			// bogies move. A push-only wagon has only a front bogie to move, and a pull-only wagon
			// cannot be pushed.
			switch(nextWagon.WagonType)
			{
					case Type.Stable:
						return FrontIsSharedJacobsBogie
							? nextWagon.PushFrontBogieBy(this, localTrack)
							: nextWagon.PushBothBogiesBy(this, localTrack);

					case Type.PushOnly:
						return nextWagon.PushFrontBogieBy(this, localTrack);

					default:
						throw new InvalidOperationException("this wagon is " + this.WagonType);
			}
		}

		private bool PushBothBogiesBy(Wagon previousWagon, LocalBSplineTrack localTrack)
		{
			// The rear pivot must lie RearOffset from the previous wagon's front coupling. Its
			// chainage guess is the previous front connection chainage plus RearOffset minus
			// RearAxleOffset.
			Point3D rearBogieCenter = previousWagon.FrontConnectionPoint;
			double rearDist = this.RearOffset;
			double rearBogieChainage =
						previousWagon.EstimateFrontConnectionPointLocalChainage()
						+ rearDist - this.RearBogie.RearAxleOffset;
			bool accepted = this.RearBogie.PushBogieToRadius(localTrack, rearBogieCenter, rearDist, rearBogieChainage);

			// This step must run after the rear bogie is placed, because the front bogie is
			// searched at InnerJointDistance around the new rear CenterPin, with a chainage guess
			// taken from the new rear axle station.
			Point3D frontBogieCenter = this.RearBogie.CenterPin;
			double frontDist = this.InnerJointDistance;
			double frontBogieChainage =
						this.RearBogie.RearAxleInfo.LocalStation + this.RearBogie.RearAxleOffset +
						this.InnerJointDistance - this.FrontBogie.RearAxleOffset;
			accepted = accepted & this.FrontBogie.PushBogieToRadius(localTrack, frontBogieCenter, frontDist, frontBogieChainage);

			UpdateWagonGeometryFromBogies();
			return accepted;
		}

		private bool PushFrontBogieBy(Wagon previousWagon, LocalBSplineTrack localTrack)
		{
			// The front pivot is searched at InnerJointDistance + RearOffset from the previous
			// wagon's front coupling, which is the whole span from the rear end to the front
			// pivot.
			Point3D frontBogieCenter = previousWagon.FrontConnectionPoint;
			double dist = this.InnerJointDistance + RearOffset;
			double frontBogieChainage =
						previousWagon.EstimateFrontConnectionPointLocalChainage()
						+ dist - this.FrontBogie.RearAxleOffset;
			bool accepted = this.FrontBogie.PushBogieToRadius(localTrack, frontBogieCenter, dist, frontBogieChainage);

			// The geometry comes from the previous wagon, so this wagon's RearConnectionPoint
			// coincides with that wagon's FrontConnectionPoint.
			UpdateWagonGeometryFromPreviousWagon(previousWagon);
			return accepted;
		}

		public bool Pull(Wagon previousWagon, LocalBSplineTrack localTrack)
		{
			if(localTrack == null || previousWagon == null)
			{
				throw new ArgumentNullException();
			}
			if(!IsStable)
			{
				throw new InvalidOperationException("this wagon is not stable (cannot push another one)");
			}
			// Only a wagon without a front bogie can be pulled. This wagon must already be placed,
			// because its RearConnectionPoint is the anchor.
			if(!previousWagon.IsPullOnly)
			{
				throw new InvalidOperationException("cannot pull previous wagon; type is " + previousWagon.WagonType);
			}
			if(this.RearBogie.RearAxleInfo == null)
			{
				throw new InvalidOperationException("this wagon is not placed on the track, yet");
			}
			if(previousWagon.FrontIsSharedJacobsBogie != this.RearIsSharedJacobsBogie)
			{
				throw new InvalidOperationException(
							String.Format("Jacobs bogie definitions don't match, previous front bogie is {0}, but this rear bogie is {1}",
								previousWagon.FrontIsSharedJacobsBogie ? "Jacobsbogie" : "not shared",
								this.RearIsSharedJacobsBogie ? "Jacobsbogie" : "not shared"));
			}

			// *ugly*
			Point3D rearBogieCenter = this.RearConnectionPoint;
			// The pulled wagon's FrontOffset is 0, so its InnerJointDistance is the radius around
			// this wagon's rear coupling. The chainage guess walks back by that span and by the
			// RearAxleOffset.
			double dist = previousWagon.InnerJointDistance;
			double rearBogieChainage =
						this.EstimateRearConnectionPointLocalChainage()
						- previousWagon.InnerJointDistance - previousWagon.RearBogie.RearAxleOffset;
			bool accepted = previousWagon.RearBogie.PullBogieToRadius(localTrack, rearBogieCenter, dist, rearBogieChainage);

			// The pulled wagon's FrontConnectionPoint becomes this wagon's RearConnectionPoint.
			previousWagon.UpdateWagonGeometryFromNextWagon(this);
			return accepted;
		}

		public bool IsValidSuccessorFor(Wagon previous)
		{
			// A first wagon must own its rear bogie, so a push-only wagon or one with a shared
			// rear bogie cannot lead.
			if(previous == null)
			{
				// only stable wagons/first wagons
				return this.RearBogie != null && !this.RearIsSharedJacobsBogie;
			}

			// Together with IsValidPredecessorFor, these rules allow a pull-only wagon only at the
			// start and a push-only wagon only at the end. Nothing may follow a push-only wagon,
			// and a pull-only wagon must be followed by a stable one.
			switch(previous.WagonType)
			{
					case Type.Stable:
						if(this.IsPullOnly) return false;
						break;

					case Type.PullOnly:
						if(!this.IsStable) return false;
						break;

					default:
						return false;
			}

			// RJB has same definition as LJB s.t. XYZ and ZYX are treated different
			// => do NOT check for head/tail position compliance, as they are to be checked only for isLeft/isRight agreement
			return previous.FrontIsSharedJacobsBogie == this.RearIsSharedJacobsBogie;
		}

		public bool IsValidPredecessorFor(Wagon next)
		{
			// A last wagon must own its front bogie, so a pull-only wagon or one with a shared
			// front bogie cannot end the composition.
			if(next == null)
			{
				// only stable wagons/last wagons
				return this.FrontBogie != null && !this.FrontIsSharedJacobsBogie;
			}

			switch(this.WagonType)
			{
					case Type.Stable:
						if(next.IsPullOnly) return false;
						break;

					case Type.PullOnly:
						if(!next.IsStable) return false;
						break;

					default:
						return false;
			}

			// RJB has same definition as LJB s.t. XYZ and ZYX are treated different
			// => do NOT check for head/tail position compliance, as they are to be checked only for isLeft/isRight agreement
			return this.FrontIsSharedJacobsBogie == next.RearIsSharedJacobsBogie;
		}

		// internal stuff

		internal double EstimateFrontConnectionPointLocalChainage()
		{
			var bogie = this.FrontBogie;
			// This is a linear estimate along the track: step back FrontAxleOffset and forward
			// FrontOffset, for example 119.95 - 1.25 + 4.6 = 123.3. The front bogie must already
			// be placed.
			return bogie.FrontAxleInfo.LocalStation - bogie.FrontAxleOffset + this.FrontOffset;
		}

		internal double EstimateRearConnectionPointLocalChainage()
		{
			var bogie = this.RearBogie;
			// This mirrors the front estimate, for example 100 + 1.25 - 4.6 = 96.65. The rear
			// bogie must already be placed.
			return bogie.RearAxleInfo.LocalStation + bogie.RearAxleOffset - this.RearOffset;
		}

		// update connection point head/tail and orientation after push/pull
		private void UpdateWagonGeometryFromBogies()
		{
			Bogie rear = this.RearBogie;
			Bogie front = this.FrontBogie;
			Point3D p1 = rear.CenterPin;
			Point3D p2 = front.CenterPin;
			// The inclination is the mean of the two outermost axles, and the chord between the
			// pivots sets the forward direction.
			double inclination = (rear.RearAxleInfo.Inclination + front.FrontAxleInfo.Inclination) / 2.0;
			var chord = new Vector3D(p1, p2).Normalize();
			CoordinateSystem3D coo = new CoordinateSystem3D(chord, inclination); // *ugly* uses system default

			DirectionRight = coo.Axis1;
			DirectionForward = coo.Axis2;
			DirectionUp = coo.Axis3;

			// The coupling points extend the chord by the end offsets; for example, RearOffset 4.6
			// puts the rear coupling 4.6 behind the rear pivot.
			RearConnectionPoint = p1 - chord.ScaleToLength(RearOffset);
			FrontConnectionPoint = p2 + chord.ScaleToLength(FrontOffset);
		}

		// update connection point head/tail and orientation after push/pull
		private void UpdateWagonGeometryFromPreviousWagon(Wagon previousWagon)
		{
			// The rear end hangs on the previous wagon, so that wagon's front bogie gives the rear
			// inclination and its front coupling is the start of the chord.
			Bogie rear = previousWagon.FrontBogie;
			Bogie front = this.FrontBogie;
			Point3D p1 = previousWagon.FrontConnectionPoint;
			Point3D p2 = front.CenterPin;
			double inclination = (rear.RearAxleInfo.Inclination + front.FrontAxleInfo.Inclination) / 2.0;
			var chord = new Vector3D(p1, p2).Normalize();
			CoordinateSystem3D coo = new CoordinateSystem3D(chord, inclination); // *ugly* uses system default

			DirectionRight = coo.Axis1;
			DirectionForward = coo.Axis2;
			DirectionUp = coo.Axis3;

			RearConnectionPoint = p1;
			FrontConnectionPoint = p2 + chord.ScaleToLength(FrontOffset);
		}

		// update connection point head/tail and orientation after pull
		private void UpdateWagonGeometryFromNextWagon(Wagon nextWagon)
		{
			// For a pulled wagon, the chord runs from its own rear pivot to the next wagon's rear
			// coupling, and that wagon's rear bogie gives the front inclination.
			Bogie rear = this.RearBogie;
			Bogie front = nextWagon.RearBogie;
			Point3D p1 = rear.CenterPin;
			Point3D p2 = nextWagon.RearConnectionPoint;
			double inclination = (rear.RearAxleInfo.Inclination + front.FrontAxleInfo.Inclination) / 2.0;
			var chord = new Vector3D(p1, p2).Normalize();
			CoordinateSystem3D coo = new CoordinateSystem3D(chord, inclination); // *ugly* uses system default

			DirectionRight = coo.Axis1;
			DirectionForward = coo.Axis2;
			DirectionUp = coo.Axis3;

			RearConnectionPoint = p1 - chord.ScaleToLength(RearOffset);
			FrontConnectionPoint = p2;
		}

		// debugging

		/// <summary>
		/// Zeigt die Drehgestelle und Kupplungen des Wagens an.
		/// </summary>
		/// <returns>String.</returns>
		public override string ToString()
		{
			// Each half is one of three fixed patterns: shared Jacobs bogie, own bogie, or ? for
			// none. For example, a stable wagon prints |-o+o----o+o-|.
			var sb = new StringBuilder(20);
			if(RearIsSharedJacobsBogie)
			{
				sb.Append("oJo----");
			}
			else if(RearBogie != null)
			{
				sb.Append("|-o+o--");
			}
			else
			{
				sb.Append("?----");
			}

			if(FrontIsSharedJacobsBogie)
			{
				sb.Append("----oJo");
			}
			else if(FrontBogie == null)
			{
				sb.Append("----?");
			}
			else
			{
				sb.Append("--o+o-|");
			}
			return sb.ToString();
		}
	}
}
