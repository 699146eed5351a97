/*
 * Holds an ordered array of wagons, checks once whether each neighbouring pair may be coupled, and
 * places the whole train on a LocalBSplineTrack for a given simulation chainage. Placement finds
 * the first stable wagon that fits the track and sets it by its rear axle. It then pulls a leading
 * pull-only wagon if there is one, and pushes the following wagons one after another. Status
 * records for each wagon whether it is on track, extrapolated or not placed. The simulation
 * chainage marks the rear end of the composition.
 */
using System;
using Brimeto.Rw.Core.Track.Geometry;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model
{
	public sealed class WagonComposition
	{
		/// <summary>
		/// A wagon still counts as fitting if it lies within this tolerance beyond either track
		/// end.
		/// </summary>
		private const double MaxExtrapolation = 0.25; // meter

		private readonly bool _firstWagonIsStable;

		/// <summary>
		/// Distance from the rear end of the composition to the rear axle of the first stable
		/// wagon; it is computed only for a valid composition.
		/// </summary>
		private readonly double _firstStableAxisOffset;

		public WagonComposition(Wagon[] wagons, String name = null)
		{
			if(wagons == null)
			{
				throw new ArgumentNullException();
			}
			int num = wagons.Length;
			if(num == 0)
			{
				throw new ArgumentException("no wagons given (empty array)");
			}

			this.Name = name;
			this.Length = 0.0;
			this.IsValid = true;

			for(int i = 0; i < num; ++i)
			{
				Wagon wagon = wagons[i];
				if(wagon == null)
				{
					throw new ArgumentException(String.Format("wagons[{0}] is null", i));
				}

				this.Length = this.Length + wagon.Length;

				Wagon prev = i == 0 ? null : wagons[i - 1];
				Wagon next = i == (num-1) ? null : wagons[i+1];

				// The & evaluates both checks for every wagon. An invalid composition is still
				// built, but the placement methods then throw.
				this.IsValid = IsValid & wagon.IsValidSuccessorFor(prev);
				this.IsValid = IsValid & wagon.IsValidPredecessorFor(next);
			}

			this.Wagons = wagons;
			this.Status = new WagonStatus[num];

			_firstWagonIsStable = wagons[0].IsStable;
			if(this.IsValid)
			{
				// A pull-only first wagon can never be last in a valid composition, so wagons[1]
				// exists. For example, RearOffset 4.6, RearAxleOffset 1.25 and a 12 m leading
				// wagon give 3.35 + 12 = 15.35.
				_firstStableAxisOffset = _firstWagonIsStable
							? wagons[0].RearOffset - wagons[0].RearBogie.RearAxleOffset
							: (wagons[1].RearOffset - wagons[1].RearBogie.RearAxleOffset) + wagons[0].Length;
			}
		}

		// data

		public String Name { get; }

		public Wagon[] Wagons { get; }

		public WagonStatus[] Status { get; }

		public double Length { get; }

		public bool IsValid { get; }

		// local

		/// <summary>
		/// Gets the true simulation beginning and end so that 
		/// the track position chainage always produces EVERY
		/// part of the given track.
		/// </summary>
		public (double simulationBegin, double simulationEnd) GetSimulationRange(
					LocalBSplineTrack track, double localBeginChainage, double localEndChainage)
		{
			if(track == null)
			{
				throw new ArgumentNullException();
			}
			if(!IsValid)
			{
				throw new InvalidOperationException();
			}
			if(localBeginChainage >= localEndChainage)
			{
				throw new ArgumentException("local begin >= end chainage");
			}

			if(localBeginChainage < track.LocalBeginStation || localEndChainage > track.LocalEndStation)
			{
				throw new ArgumentOutOfRangeException();
			}

			// Starting one composition length earlier puts the front end of the train at the begin
			// chainage in the first step; for example, begin 0, end 500 and Length 80 give (-80,
			// 500).
			double simulationBegin = localBeginChainage - this.Length;
			double simulationEnd = localEndChainage;

			return (simulationBegin: simulationBegin, simulationEnd: simulationEnd);
		}

		public void SetWagonsToSimulationChainage(double simulationChainage, LocalBSplineTrack track)
		{
			if(track == null)
			{
				throw new ArgumentNullException();
			}
			if(!IsValid)
			{
				throw new InvalidOperationException();
			}

			int num = this.Wagons.Length;
			for(int i = 0; i < num; ++i)
			{
				// Statuses from an earlier call are cleared, and wagons that are never reached
				// stay NotPlaced.
				this.Status[i] = WagonStatus.NotPlaced;
			}

			int iWgn = _firstWagonIsStable ? 0 : 1;
			double chainage = simulationChainage + _firstStableAxisOffset;
			Wagon wagon = Wagons[iWgn];

			// Walks forward until a stable wagon fits, moving the chainage from the current rear
			// axle to that wagon's front end and then to the next wagon's rear axle. Reaching the
			// end of the array or a non-stable wagon leaves every wagon NotPlaced.
			while(!IsStableWagonOnTrack(wagon, chainage, track))
			{
				++iWgn;
				if(iWgn >= num)
				{
					return;
				}

				chainage += wagon.RearBogie.RearAxleOffset + wagon.InnerJointDistance + wagon.FrontOffset;
				wagon = Wagons[iWgn];

				if(!wagon.IsStable)
				{
					return;
				}

				chainage += wagon.RearOffset - wagon.RearBogie.RearAxleOffset;
			}

			bool accepted = wagon.SetRearAxleToLocalChainage(chainage, track);
			this.Status[iWgn] = accepted ? WagonStatus.OnTrack : WagonStatus.Extrapolated;

			// *ugly* more fixing lost of first push-only wagon
			if(!_firstWagonIsStable && iWgn == 1)
			{
				// The leading wagon is pulled only if its rear axle stays within tolerance of the
				// track begin.
				double pullLocalChainage = wagon.EstimateRearConnectionPointLocalChainage();
				Wagon wagon0 = this.Wagons[0];
				if(IsPulledWagonOnTrack(pullLocalChainage, wagon0, track))
				{
					accepted = wagon.Pull(wagon0, track);
					this.Status[0] = accepted ? WagonStatus.OnTrack : WagonStatus.Extrapolated;
				}
			}

			// Pushing stops quietly at the first wagon that would overrun the track end. A push
			// that is not accepted marks that wagon Extrapolated and ends placement. A push-only
			// wagon is always last in a valid composition, so it never has to push.
			for(++iWgn; iWgn < num; ++iWgn)
			{
				Wagon nextWagon = this.Wagons[iWgn];
				double pushLocalChainage = wagon.EstimateFrontConnectionPointLocalChainage();
				if(!IsPushedWagonOnTrack(pushLocalChainage, nextWagon, track))
				{
					break;
				}

				accepted = wagon.Push(nextWagon, track);
				if(accepted)
				{
					this.Status[iWgn] = WagonStatus.OnTrack;
				}
				else
				{
					this.Status[iWgn] = WagonStatus.Extrapolated;
					return;
				}

				wagon = nextWagon;
			}
		}

		private static bool IsStableWagonOnTrack(Wagon w, double rearAxleLocalChainage, LocalBSplineTrack track)
		{
			// A wagon fits when its rear axle is at most MaxExtrapolation before the begin and its
			// front axle, found by summing the offsets, is at most MaxExtrapolation past the end.
			if(rearAxleLocalChainage < track.LocalBeginStation - MaxExtrapolation)
			{
				return false;
			}

			double localWagonEndChainage = rearAxleLocalChainage + w.RearBogie.RearAxleOffset + w.InnerJointDistance + w.FrontBogie.FrontAxleOffset;

			return localWagonEndChainage <= track.LocalEndStation + MaxExtrapolation;
		}

		private static bool IsPulledWagonOnTrack(double localChainagePullPoint, Wagon wagon, LocalBSplineTrack track)
		{
			// Walks back from the pull point by FrontOffset, InnerJointDistance and RearAxleOffset
			// to the pulled wagon's rear axle; only the begin side is checked.
			double localWagonEndToPullChainage = wagon.RearBogie.RearAxleOffset + wagon.InnerJointDistance + wagon.FrontOffset;
			double localWagonBeginChainage = localChainagePullPoint - localWagonEndToPullChainage;

			return localWagonBeginChainage >= track.LocalBeginStation - MaxExtrapolation;
		}

		private static bool IsPushedWagonOnTrack(double localChainagePushPoint, Wagon wagon, LocalBSplineTrack track)
		{
			// Walks forward from the push point by RearOffset, InnerJointDistance and
			// FrontAxleOffset to the pushed wagon's front axle; only the end side is checked.
			double localWagonBeginToPushChainage = wagon.RearOffset + wagon.InnerJointDistance + wagon.FrontBogie.FrontAxleOffset;
			double localWagonEndChainage = localChainagePushPoint + localWagonBeginToPushChainage;

			return localWagonEndChainage <= track.LocalEndStation + MaxExtrapolation;
		}
	}
}
