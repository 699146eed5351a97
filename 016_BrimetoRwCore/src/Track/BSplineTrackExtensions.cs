/*
 * Extension methods on BSplineTrack that convert between internal chainage (on the chainage line)
 * and local chainage (along the local track), find where two tracks overlap, project one track's
 * point onto a measured local track, and build a parallel offset track. The overlap methods
 * project the other track's end points onto this track, clamp them to this track's local range,
 * order them, and may swap in this track's own end points. Projection to a measured track takes an
 * initial guess from the measured track's local projection, then iterates against a plane through
 * the target point. Offsetting shifts the local track at every spline knot, builds a new
 * LocalBSplineTrack, copies the chainage line and remaps main points and horizontal elements.
 * CoordinateOffset is a serializable lateral/height pair.
 */
#region Using directives./*variations of projections, calculations*/
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Track.Metadata;
using Brimeto.Rw.Core.Track.Metadata.ChainageData;
using Brimeto.Rw.Core.Track.Metadata.Generic;
using Brimeto.Rw.Core.Track.Metadata.Generic.ParallelOffset;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.Core.Track.Projections;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
#endregion

namespace Brimeto.Rw.Core.Track
{
	public static class BSplineTrackExtensions
	{
	    /// <summary>
	    /// Runs a full evaluation at the internal station and keeps only its local station.
	    /// </summary>
	    public static double ConvertInternalToLocalStation(this BSplineTrack track, double internalStation)
	    {
            if (track == null) throw new ArgumentNullException();

	        return track.EvaluateAtInternalStation(internalStation).LocalStation;
	    }
        public static double ConvertLocalToInternalStation(this BSplineTrack track, double localStation)
        {
            if (track == null)  throw new ArgumentNullException();

            // Evaluates the 3D centre at the local station on the local track, then projects that
            // point onto the chainage line, whose out value is the internal station returned.
            ILocalTrackInfo evLocal =  track.LocalTrack.EvaluateAtLocalStation(localStation);
            track.ChainageLine.ProjectToChainage(evLocal.TrackCenter, out double internalStation);
            return internalStation;
        }

	    /// <summary>
	    /// Throws when both projections land on the same local station, so the tracks share no
	    /// range; the returned Direction says whether the other track runs with this one
	    /// (Ascending) or against it (Descending).
	    /// </summary>
	    public static Direction GetSharedRange(this BSplineTrack track, BSplineTrack other, bool indirectCalculation, bool perpendicularToGradient,
	                                           out ITrackInfo validMin, out ITrackInfo validMax)
	    {
            if (track == null || other == null) throw new ArgumentNullException();
                   
			Point3D otherLocalStartPt = other.LocalTrack.EvaluateAtLocalStation(other.LocalBeginStation).TrackCenter;
			Point3D otherLocalEndPt = other.LocalTrack.EvaluateAtLocalStation(other.LocalEndStation).TrackCenter;

		    // min comes from the other track's start and max from its end; they are swapped below
		    // when the other track runs the opposite way.
		    ITrackInfo min = GetClosestValidProjection(track, indirectCalculation, otherLocalStartPt, perpendicularToGradient);
			ITrackInfo max = GetClosestValidProjection(track, indirectCalculation, otherLocalEndPt, perpendicularToGradient);

            Direction direction;
			if (min.LocalStation < max.LocalStation)
			{
				validMin = min;
				validMax = max;
                direction = Direction.Ascending;
			}
			else if (max.LocalStation < min.LocalStation)
			{
				// Example: the other start projects to local station 250 and the end to 100, so
				// validMin is at 100, validMax at 250, and the direction is Descending.
				validMin = max;
				validMax = min;
                direction = Direction.Descending;
			}
		    else
		        throw new ArgumentOutOfRangeException(nameof(other), "tracks don't share any chainage region");

            // is the track really closer than the other ones
            double distMin = Point3D.Distance(direction == Direction.Ascending ? otherLocalStartPt : otherLocalEndPt, validMin.TrackCenter);
            double distMax = Point3D.Distance(direction == Direction.Ascending ? otherLocalEndPt : otherLocalStartPt, validMax.TrackCenter);

			// If this track's own begin point lies closer to the other track than the clamped
			// projection was, the begin point becomes the lower bound.
			ITrackInfo bf = track.EvaluateAtLocalStation(track.LocalBeginStation);
			if (other.TryProject(indirectCalculation, bf.TrackCenter, perpendicularToGradient, out ITrackProjectionResult bfPrj))
			{
					if (bfPrj.TrackCenter.Distance(bfPrj.OriginalPoint) < distMin)
						validMin = bf;
			}

			ITrackInfo ef = track.EvaluateAtLocalStation(track.LocalEndStation);
			// The same test for this track's end point, reusing bfPrj for the result.
			if (other.TryProject(indirectCalculation, ef.TrackCenter, perpendicularToGradient, out bfPrj))
			{
					if (bfPrj.TrackCenter.Distance(bfPrj.OriginalPoint) < distMax)
						validMax = ef;
			}
            
			return direction;
	    }

		/// <summary>
		/// Tries the full projection first and, if that fails, falls back to the local projection,
		/// which yields a station without a success flag. Either result is clamped to the local
		/// range: with range 0..500, a projection at 520 is evaluated at 500. An in-range full
		/// projection is returned as is, with its original point.
		/// </summary>
		private static ITrackInfo GetClosestValidProjection(BSplineTrack track, bool indirectCalculation, Point3D point, bool perpendicularToGradient)
		{
		    double b = track.LocalBeginStation;
		    double e = track.LocalEndStation;
				
			if (track.TryProject(indirectCalculation, point, perpendicularToGradient, out ITrackProjectionResult  prj ))
			{
				if (prj.LocalStation < b)
					return track.EvaluateAtLocalStation(b);
				if (prj.LocalStation > e)
					return track.EvaluateAtLocalStation(e);
				return prj;
			}

            // Fallback when TryProject fails.
            ILocalTrackProjectionResult prjLoc = track.LocalTrackProjection.Project(point, perpendicularToGradient);

            // make sure that the chosen min/max is not outside of the tracks valid range
            if (prjLoc.LocalStation < b)
            {
                return track.EvaluateAtLocalStation(b);
			}
            if (prjLoc.LocalStation > e)
			{
                return track.EvaluateAtLocalStation(e);
			}

		    return track.EvaluateAtLocalStation(prjLoc.LocalStation);
		}

        /// <summary>
        /// Same procedure as GetSharedRange, but uses only local projections and returns false
        /// where GetSharedRange would throw.
        /// </summary>
        public static bool TryGetSharedLocalRange(this BSplineTrack track, BSplineTrack other, bool perpendicularToGradient,
                                                  out ILocalTrackInfo validMin, out ILocalTrackInfo validMax, out Direction direction)
        {
            if (track == null || other == null) throw new ArgumentNullException();

            LocalBSplineTrack tT = track.LocalTrack;
            LocalBSplineTrack tO = other.LocalTrack;

            Point3D otherLocalStartPt = tO.EvaluateAtLocalStation(other.LocalBeginStation).TrackCenter;
            Point3D otherLocalEndPt = tO.EvaluateAtLocalStation(other.LocalEndStation).TrackCenter;

            LocalTrackProjection prjT = track.LocalTrackProjection;
            ILocalTrackInfo min = prjT.Project(otherLocalStartPt, perpendicularToGradient);
            ILocalTrackInfo max = prjT.Project(otherLocalEndPt, perpendicularToGradient);

            // check if the projections on the target are "too tight"
            if (min.LocalStation.Equals(max.LocalStation))
            {
                // Equal stations before clamping mean the other track maps to a single point on
                // this one.
                validMin = null; validMax = null;
                direction = Direction.Unknown;
                return false;
            }

            double b = track.LocalBeginStation;
            double e = track.LocalEndStation;

            // make sure that the chosen min/max is not outside of the tracks valid range
            min = (min.LocalStation < b) ? tT.EvaluateAtLocalStation(b) :
                  (min.LocalStation > e) ? tT.EvaluateAtLocalStation(e) : min;
            max = (max.LocalStation < b) ? tT.EvaluateAtLocalStation(b) :
                  (max.LocalStation > e) ? tT.EvaluateAtLocalStation(e) : max;

            // Clamping can push both bounds to the same end, for example when the other track lies
            // wholly beyond e; the else branch then reports failure.
            if (min.LocalStation < max.LocalStation)
            {
                validMin = min;
                validMax = max;
                direction = Direction.Ascending;
            }
            else if (max.LocalStation < min.LocalStation)
            {
                validMin = max;
                validMax = min;
                direction = Direction.Descending;
            }
            else
            {
                validMin = null; validMax = null;
                direction = Direction.Unknown;
                return false;
            }

            // is the track really closer than the other ones
            double distMin = Point3D.Distance(direction == Direction.Ascending ? otherLocalStartPt : otherLocalEndPt, validMin.TrackCenter);
            double distMax = Point3D.Distance(direction == Direction.Ascending ? otherLocalEndPt : otherLocalStartPt, validMax.TrackCenter);

            ITrackInfo bf = track.EvaluateAtLocalStation(track.LocalBeginStation);
            ILocalTrackProjectionResult prj = other.LocalTrackProjection.Project(bf.TrackCenter, perpendicularToGradient);
            // Only a valid projection may replace the lower bound with this track's begin point.
            if (prj.IsValid())
            {
                if (prj.TrackCenter.Distance(prj.OriginalPoint) < distMin)
                    validMin = bf;
            }

            ITrackInfo ef = track.EvaluateAtLocalStation(track.LocalEndStation);
            prj = other.LocalTrackProjection.Project(ef.TrackCenter, perpendicularToGradient);
            if (prj.IsValid())
            {
                if (prj.TrackCenter.Distance(prj.OriginalPoint) < distMax)
                    validMax = ef;
            }

            return true;
        }

		/// <summary>
		/// Projects the specified measured chainage location on the measured local track (in 3D).
		/// </summary>
		/// <remarks>Be patient, this method may be slow!</remarks>
		public static bool TryProjectTrackCenterToStation(this BSplineTrack track, double internalStation, LocalBSplineTrack measuredLocalTrack,
		                                                  bool perpendicular2Gradient, out ITrackProjectionResult result)
		    => track.TryProjectToStation(internalStation, measuredLocalTrack, perpendicular2Gradient, ti => ti.TrackCenter, out result);

		/// <summary>
		/// Projects the specified measured chainage location on the measured local track, using a selector to select the point to project.
		/// </summary>
		/// <remarks>Be patient, this method may be slow!</remarks>
		public static bool TryProjectToStation(this BSplineTrack track, double internalStation, LocalBSplineTrack measuredLocalTrack,
		                                       bool perpendicular2Gradient, Func<ILocalTrackInfo, Point3D> selector, out ITrackProjectionResult result)
		{
			// result stays null on every false path.
			result = null;

			// check arguments
			if (track == null || measuredLocalTrack == null || selector == null)
				return false;

			// evaluate target
			if (!track.TryEvaluateAtInternalStation(internalStation, out ITrackInfo evTarget))
				return false;

			// initial guess & target plane
			if (!TryPreparePlaneAndInitialGuess(measuredLocalTrack, evTarget, perpendicular2Gradient, out Plane3D targetPlane, out ILocalTrackInfo guess))
				return false;

			// data
            double guessMin = measuredLocalTrack.LocalBeginStation;
            double guessMax = measuredLocalTrack.LocalEndStation;

			// newton iteration
			int itCnt = 0;
			// Each step moves the guess along the measured track by the signed distance of the
			// selected point from the target plane. The plane normal points the same way as the
			// measured track, so a positive distance means the guess is ahead: at station 120 with
			// d = 0.3, the next guess is 119.7. The loop stops after 100 steps.
			while (itCnt++ < 100)
			{
				// measured position of target point, offset away from (!) target plane
				Point3D guessPos = selector(guess);
				double d = targetPlane.SignedDistance(guessPos);
				// Once within 1E-5 of the plane, the point is projected onto this track with
				// indirect calculation, and that projection's outcome is the result.
				if (Math.Abs(d) < 1E-5)
				{
					return track.TryProject(true, guessPos, perpendicular2Gradient, out result);
				}

				// get closer by the distance
			    double guessStation = guess.LocalStation - d;

			    // A step leaving the measured track's local range ends the search with false.
			    if (guessStation < guessMin || guessStation > guessMax)
			        return false;

			    // make the projection the next guess
                guess = measuredLocalTrack.EvaluateAtLocalStation(guessStation);
			}

			// giving up
			return false;
		}

		/// <summary>
		/// The initial guess is the measured track's local projection of the target centre. The
		/// plane runs through the target centre, normal to the target's forward direction, which is
		/// flattened to horizontal when not perpendicular to the gradient. The normal is flipped
		/// when the measured track runs the opposite way.
		/// </summary>
		private static bool TryPreparePlaneAndInitialGuess(LocalBSplineTrack measuredLocalTrack, ILocalTrackInfo targetInfo, bool perpendicular2Gradient,
		                                                   out Plane3D targetPlane, out ILocalTrackInfo meas)
		{
			Point3D targetPos = targetInfo.TrackCenter;
			Vector3D forwardDir = targetInfo.DirectionForward;
			if (!perpendicular2Gradient)
				forwardDir = new Vector3D(forwardDir.X, forwardDir.Y, 0).Normalize();

			// project down the target position to the measured track
			ILocalTrackProjectionResult prj = new LocalTrackProjection(measuredLocalTrack).Project(targetPos, true);

			// initial guess
			meas = prj;

			double angle = Vector3D.DotProduct(prj.DirectionForward, forwardDir);
			targetPlane = (angle) > 0 ?
							  new Plane3D(targetPos, forwardDir) : // target and meas are roughly aligned
							  new Plane3D(targetPos, -forwardDir);// target and meas piont in opposite directions (measured) e.g. v-lines

			// Returns false when the two directions differ by more than 45° (|cos| below √2/2),
			// though both out values are already set.
			return Math.Abs(angle) >= 0.70710678; // sqrt(2)/2
		}

	    /// <summary>
	    /// Offsets the specified track (e.g. expensive operation).
	    /// </summary>
	    /// <param name="track">The track.</param>
	    /// <param name="lateral">The offset to the left (+left, -right).</param>
	    /// <param name="height">The offset upwards (+up, - down).</param>
	    /// <param name="perpendicularToCant">if set to <c>true</c> the offset will be perpendicular to the cant.</param>
	    /// <param name="perpendicularToGradient">if set to <c>true</c> the offset will be perpendicular  to the gradient.</param>
	    /// <returns></returns>
        public static BSplineTrack CreateOffsetTrack(this BSplineTrack track, double lateral, double height, bool perpendicularToCant, bool perpendicularToGradient)
        {
            // note: the differences of the offset in up-down may be significant, depending on lateral and if perpendicular to cant

            // get the local track
            if (track == null)
                return null;

            LocalBSplineTrack local = track.LocalTrack;
            var spline = local.ReferenceSpline;
            // One offset data point per reference-spline data point, evaluated at its knot, so the
            // offset track has the same number of data points.
            int cnt = spline.NumDataPoints;
            var dps = new List<TrackDataPoint>(cnt);

            // shift in local coordinates
		    for (int i = 0; i < cnt; i++)
		    {
                // instead of straight positional offset we prefer surface offset
                double t =  spline.KnotValueForIndex(i);
		        ILocalTrackInfo ti = local.EvaluateAtParametric(t);
                // Inclination, gauge and reference rails are copied unchanged from the source;
                // only the position moves.
                Point3D posOffset = ti.TransformPointFromCenter(lateral, height, perpendicularToGradient, perpendicularToCant);

		        // create datapoint
                TrackDataPoint dpOffset = new TrackDataPoint(posOffset.X, posOffset.Y, posOffset.Z, ti.Inclination, ti.Gauge, ti.HeightReferenceRail, ti.PositionReferenceRail);

                dps.Add(dpOffset);
		    }
            
            // Tagged as ParallelOffset, with the source's reference gauge and base cant.
            var localskew = new LocalBSplineTrack(dps, BSplineTrackSource.ParallelOffset, track.ReferenceGauge, track.BaseCant, 0, double.NaN);


            // The copied chainage line keeps internal stations tied to the source alignment.
            ChainageLine cl = track.ChainageLine.Copy();
            // deal with metadata
		    var converter = LocalBSplineTrackConstruction.CreateLocalStationConverter(track.LocalTrack, localskew);

            // Only main points and horizontal elements carry over, remapped from source local
            // stations to offset-track local stations; the offset parameters are stored as
            // ParallelOffsetTrackMetadata.
            TrackMetadata metaOffset = new TrackMetadata(CreateOffsetMetadata(track.Metadata.MainPoints, converter).ToList(),
                                                        CreateOffsetMetadata(track.Metadata.HorizontalElements, converter, lateral).ToList(),
                                                        new List<GenericMetadata>{ new ParallelOffsetTrackMetadata(lateral, height, perpendicularToCant, perpendicularToGradient)});
            return new BSplineTrack(localskew, cl, metaOffset);
        }

        private static IEnumerable<ChainageMetadataItemBase> CreateOffsetMetadata(IEnumerable<TrackMainPoint> src, LinearInterpolation localStationConverter)
        {
            foreach (TrackMainPoint mp in src)
            {
                // The converter maps a source local chainage to the offset track's local chainage.
                double st = localStationConverter.EvaluateSingle(mp.LocalChainage);
                yield return new TrackMainPoint(st, mp.Class, mp.Type);
            }               
        }

        private static IEnumerable<IntervalMetadataItemBase> CreateOffsetMetadata(IEnumerable<HorizontalTrackElement> src, LinearInterpolation localStationConverter, double lateral)
        {
            foreach (HorizontalTrackElement ti in src)
            {
                // Start and end are mapped separately, so element lengths follow the offset track.
                double stS = localStationConverter.EvaluateSingle(ti.LocalStartChainage);
                double stE = localStationConverter.EvaluateSingle(ti.LocalEndChainage);

                // special case
                if (ti is HorizontalDirectionChangeElement hdir)
                {
                    // A direction-change element keeps only its mapped start and its direction
                    // change.
                    yield return new HorizontalDirectionChangeElement(stS, hdir.DirectionChange);
                }
                else
                {
                    // as per fo-63 the lateral distance or radius should be reversed so it is correct for the generated track
                    var rs = ti.RadiusStart.Equals(0d) ? 0d : ti.RadiusStart -lateral;
                    // A zero radius stays zero; any other radius is reduced by the lateral offset,
                    // e.g. 300 with lateral 2 becomes 298.
                    var re = ti.RadiusEnd.Equals(0d) ? 0d : ti.RadiusEnd - lateral;
                    
                    yield return new HorizontalTrackElement(stS, stE, ti.Type, rs, re);
                }
            }
        }
    }

    /// <summary>
    /// Both members are required, so serialized data lacking either fails to deserialize.
    /// </summary>
    [DataContract(Name = "CoordinateOffset", Namespace = "urn:Brimeto.Rw.Core")]
    public readonly struct CoordinateOffset
    {
        [DataMember(IsRequired = true, Order=0, Name = "Lateral")] public readonly double Lateral;
        [DataMember(IsRequired = true, Order=1, Name = "Height")] public readonly double Height;

        public CoordinateOffset(double lateral, double height)
        {
            Lateral = lateral;
            Height = height;
        }

        /// <summary>
        /// Example: lateral 1.5 and height -0.25 give "[ 1.500 -0.250]".
        /// </summary>
        public override string ToString() 
            => string.Format(CultureInfo.InvariantCulture, "[{0,6:F3} {1,6:F3}]", Lateral, Height);
     }
}
