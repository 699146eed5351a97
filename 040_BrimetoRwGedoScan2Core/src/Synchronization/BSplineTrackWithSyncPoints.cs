/*
 * Builds a track tied to design reference data. Each raw trolley synchronization item is
 * optionally renamed through an edit map, then located on the B-spline track, either by chainage
 * or by projecting a named reference point, and stored with its spline parameter. Items that
 * cannot be located, or that repeat an earlier point or location, are kept as errors instead. The
 * private constructor splits the valid points into chainage and reference-point lookups, records
 * which reference points went unused, and writes sorted point and image annotations into the
 * track's metadata. The travel distance methods later walk the chosen rail through spline
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Track.Metadata.Generic;
using Brimeto.Rw.Core.Track.Metadata.Generic.Annotations;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.Synchronization.Errors;
using Brimeto.Rw.IO.BinaryStreams.Scans;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.IO.Trolley.Items;

namespace Brimeto.Rw.GedoScan2.Core.Synchronization
{
    /// <summary>
    /// Contains a bspline track together with synchronization points.
    /// Synchronization points bring the original project track coordinates from the scan file
    /// in sync with reference points from infrastructure design (for instance, gantries or other map coordinates).
    /// </summary>
    public class BSplineTrackWithSyncPoints
    {
        /// <summary>Mapping.</summary>
        private readonly IReadOnlyDictionary<SynchronizationPoint, double> _synchronizationPoints;

        /// <summary>Create.</summary>
        /// <param name="track">Track.</param>
        /// <param name="synchronizationItems">Synchronization items.</param>
        /// <param name="referencePoints">Reference points.</param>
        /// <param name="mode">Mode.</param>
        /// <returns>BSplineTrackWithSyncPoints.</returns>
        public static BSplineTrackWithSyncPoints Create(BSplineTrack track, List<ITrolleySynchronizationItem> synchronizationItems, IDictionary<string, Point3D> referencePoints, SynchronizationMode mode)
        {
            // Convenience overload with no rename map, no non-perpendicular coordinates and no
            // point markers; every overload ends in the internal Create.
            return Create(track, synchronizationItems, referencePoints, mode, null, null, null);
        }

        /// <summary>Create.</summary>
        /// <param name="track">Track.</param>
        /// <param name="synchronizationItems">Synchronization items.</param>
        /// <param name="referencePoints">Reference points.</param>
        /// <param name="mode">Mode.</param>
        /// <param name="editPtNoMap">EditPointNo Map.</param>
        /// <returns>BSplineTrackWithSyncPoints.</returns>
        public static BSplineTrackWithSyncPoints Create(BSplineTrack track, List<ITrolleySynchronizationItem> synchronizationItems, IDictionary<string, Point3D> referencePoints, SynchronizationMode mode, Dictionary<string, string> editPtNoMap)
        {
            return Create(track, synchronizationItems, referencePoints, mode, editPtNoMap, null, null);
        }

        /// <summary>
        /// Overload without a rename map; the point markers become track annotations in the
        /// constructor.
        /// </summary>
        public static BSplineTrackWithSyncPoints Create(BSplineTrack track, List<ITrolleySynchronizationItem> synchronizationItems, IDictionary<string, Point3D> referencePoints, SynchronizationMode mode, Dictionary<string, Point3D> nonPerpendicularReferencePointCoordinates, PointMarker[] pointMarker)
        {
            return Create(track, synchronizationItems, referencePoints, mode, null, nonPerpendicularReferencePointCoordinates, pointMarker);
        }

        /// <summary>
        /// Overload with only non-perpendicular coordinates, which are stored as given and play no
        /// part in locating points.
        /// </summary>
        public static BSplineTrackWithSyncPoints Create(BSplineTrack track, List<ITrolleySynchronizationItem> synchronizationItems, IDictionary<string, Point3D> referencePoints, SynchronizationMode mode, Dictionary<string, Point3D> nonPerpendicularReferencePointCoordinates)
        {
            return Create(track, synchronizationItems, referencePoints, mode, null, nonPerpendicularReferencePointCoordinates, null);
        }

        /// <summary>Create.</summary>
        /// <param name="track">Track.</param>
        /// <param name="synchronizationItems">Synchronization items.</param>
        /// <param name="referencePoints">Reference points.</param>
        /// <param name="mode">Mode.</param>
        /// <param name="editPtNoMap">EditPointNo Map.</param>
        /// <param name="pointMarker">Point Markers.</param>
        /// <returns>BSplineTrackWithSyncPoints.</returns>
        internal static BSplineTrackWithSyncPoints Create(BSplineTrack track, List<ITrolleySynchronizationItem> synchronizationItems, IDictionary<string, Point3D> referencePoints, SynchronizationMode mode, Dictionary<string, string> editPtNoMap, Dictionary<string, Point3D> nonPerpendicularReferencePointCoordinates, PointMarker[] pointMarker)
        {
            ArgumentNullException.ThrowIfNull(track);
            ArgumentNullException.ThrowIfNull(synchronizationItems);

            // This counts raw items before renaming and validation, so a build can pass this check
            // and still end up with fewer valid points once errors are set aside.
            int syncItemsCount = synchronizationItems.Count;

            // Absolute, UsingIMU and PseudoAbsolute each need at least two items, and DesignData
            // needs at least one; any other mode has no minimum here.
            if (mode == SynchronizationMode.Absolute && syncItemsCount < 2)
            {
                throw new InvalidDataException($"Synchronization with absolute measurement requires two or more synchronisation points, found {syncItemsCount}.");
            }
            if (mode == SynchronizationMode.UsingIMU && syncItemsCount < 2)
            {
                throw new InvalidDataException($"Synchronization with IMU measurement requires two or more synchronisation points, found {syncItemsCount}.");
            }

            if (mode == SynchronizationMode.PseudoAbsolute && syncItemsCount < 2)
            {
                throw new InvalidDataException($"Pseudo absolute measurement requires two or more synchronisation points, found {syncItemsCount}.");
            }

            if (mode == SynchronizationMode.DesignData && synchronizationItems.Count < 1)
            {
                throw new InvalidDataException("Synchronization with design data requires one or more synchronisation points, none found.");
            }

            // Valid points map to their spline parameter and invalid ones go to the error list, so
            // a bad item never aborts the whole build.
            var syncPointMap = new Dictionary<SynchronizationPoint, double>();
            var syncPointErrors = new List<SynchronizationPointError>();

            // synchronization items are not guaranteed to be well-behaved,
            // there can be duplicates or invalid synchronization points,
            // so we check if every item is well-behaved first.
            foreach (ITrolleySynchronizationItem syncPointItem in synchronizationItems)
            {
                // A null result means the rename map maps this point number to null; the item is
                // then dropped without an error entry.
                ITrolleySynchronizationItem translatedSyncPointItem = Translate(syncPointItem, editPtNoMap);
                if (translatedSyncPointItem != null)
                {
                    var syncPoint = new SynchronizationPoint(translatedSyncPointItem);
                    // List order matters: the first occurrence of a point or location is kept, and
                    // later repeats become errors.
                    var error = MapSynchronizationPoint(syncPoint, syncPointMap, track, referencePoints);
                    if (error != null)
                    {
                        syncPointErrors.Add(error);
                    }
                }
            }

            // The constructor also adds annotation metadata to the track, so Create changes the
            // track passed in.
            return new BSplineTrackWithSyncPoints(track, syncPointMap, editPtNoMap, syncPointErrors, mode, referencePoints, nonPerpendicularReferencePointCoordinates, pointMarker);
        }

        /// <summary>
        /// On success it adds the point to map and returns null. On failure it returns an error and
        /// leaves map unchanged. The key lookup uses SynchronizationPoint's own equality.
        /// </summary>
        private static SynchronizationPointError MapSynchronizationPoint(SynchronizationPoint syncPoint, Dictionary<SynchronizationPoint, double> map, BSplineTrack track, IDictionary<string, Point3D> referencePoints)
        {
            // duplicate points or locations are invalid.
            if (map.ContainsKey(syncPoint))
            {
                return new SynchronizationPointError(syncPoint, InvalidSynchronizationPointReason.DuplicateSynchronizationPoint);
            }

            // Locating also stores the reference position on syncPoint, even when the location
            // check below then rejects the point.
            SynchronizationPointError error = TryGetParametricLocation(track, syncPoint, referencePoints, out double t);

            if (error != null)
            {
                return error;
            }

            // Two different points whose spline parameters differ by less than 1e-10, such as two
            // names that project onto the same spot, count as one location, and the later one is
            // rejected. This scans all stored values, so the cost grows with the number of points.
            if (map.Values.Any(a => Math.Abs(a - t) < 1e-10))
            {
                return new SynchronizationPointError(syncPoint, InvalidSynchronizationPointReason.DuplicateSynchronizationLocation);
            }

            map.Add(syncPoint, t);
            return null;
        }

        /// <summary>
        /// Chainage takes precedence: a point with a chainage is never looked up by name. On
        /// failure t is NaN and an error is returned; on success t is the spline parameter and null
        /// is returned.
        /// </summary>
        private static SynchronizationPointError TryGetParametricLocation(BSplineTrack track, SynchronizationPoint syncPoint, IDictionary<string, Point3D> referencePoints, out double t)
        {
            if (syncPoint.Chainage.HasValue)
            {
                double innerEdgeLeft = syncPoint.Chainage.Value;

                // The chainage is evaluated as an internal station, and values outside the track's
                // range give ChainageOutOfRange.
                if (!track.TryEvaluateAtInternalStation(innerEdgeLeft, out ITrackInfo ti))
                {
                    t = Double.NaN;
                    return new SynchronizationPointError(syncPoint, InvalidSynchronizationPointReason.ChainageOutOfRange);
                }

                t = ti.ParametricSplineLocation;
                // For chainage points the track centre at that station becomes the reference
                // point, which the constructor later collects by chainage.
                syncPoint.ReferencePoint = ti.TrackCenter;
                return null;
            }

            // else, there's a reference point that we need to evaluate based on its name.
            if (referencePoints == null || referencePoints.Count == 0)
            {
                // Without any reference points, every name-based point fails with
                // NoReferencePointsFound, whatever its identifier.
                t = Double.NaN;
                return new SynchronizationPointError(syncPoint, InvalidSynchronizationPointReason.NoReferencePointsFound);
            }

            string identifier = syncPoint.Identifier;
            // Identifiers must match the reference point keys as the dictionary compares them,
            // after any renaming by Translate.
            if (!referencePoints.TryGetValue(identifier, out Point3D point))
            {
                t = Double.NaN;
                return new SynchronizationPointError(syncPoint, InvalidSynchronizationPointReason.MissingReferencePoint);
            }

            // Set before projecting, so a point that then falls outside the track still carries
            // its design position in its error.
            syncPoint.ReferencePoint = point;

            // The design position is projected onto the track; no projection gives
            // ReferencePointOutOfRange, otherwise the projection's spline parameter is used.
            if (!track.TryProject(true, point, false, out ITrackProjectionResult projectionResult))
            {
                t = Double.NaN;
                return new SynchronizationPointError(syncPoint, InvalidSynchronizationPointReason.ReferencePointOutOfRange);
            }

            t = projectionResult.ParametricSplineLocation;
            return null;
        }

        /// <summary>Translate.</summary>
        /// <param name="item">Item.</param>
        /// <param name="map">Map.</param>
        /// <returns>ITrolleySynchronizationItem.</returns>
        public static ITrolleySynchronizationItem Translate(ITrolleySynchronizationItem item, Dictionary<string, string> map)
        {
            // Without a map, every item passes through unchanged.
            if (map == null || map.Count == 0)
            {
                return item;
            }

            // Looks up the point number. No entry keeps the original item, an entry with a null
            // value drops it, and any other value builds a copy under the new name with the same
            // timestamp and odometer; for example, map {"12": "G4"} turns point 12 into G4.
            if (item is TrolleySynchronizationPoint sp)
            {
                return map.TryGetValue(sp.PointNumber, out string translatedLocation)
                    ? (translatedLocation == null ? null : new TrolleySynchronizationPoint(translatedLocation, sp.TimeStamp, sp.Odometer))
                    : sp;
            }

            // Chainage point numbers follow the same rules and also keep their chainage direction.
            if (item is TrolleyChainagePointNumber cp)
            {
                return map.TryGetValue(cp.PointNumber, out string translatedLocation)
                    ? (translatedLocation == null ? null : new TrolleyChainagePointNumber(translatedLocation, cp.TimeStamp, cp.Odometer, cp.ChainageDirection))
                    : cp;
            }

            // Other item types are never renamed.
            return item;
        }

        /// <summary>
        /// Copies the errors and derives lookups from the valid points; annotations are written
        /// only into track metadata that has none yet.
        /// </summary>
        private BSplineTrackWithSyncPoints(BSplineTrack track, IReadOnlyDictionary<SynchronizationPoint, double> map, Dictionary<string, string> editPtNoMap, IEnumerable<SynchronizationPointError> errors, SynchronizationMode mode, IDictionary<string, Point3D> allReferencePoints, Dictionary<string, Point3D> nonPerpendicularReferencePointCoordinates, PointMarker[] pointMarker)
        {
            Track = track ?? throw new ArgumentNullException(nameof(track));
            _synchronizationPoints = map ?? new Dictionary<SynchronizationPoint, double>();
            Mode = mode;
            EditPointNoMap = editPtNoMap ?? new Dictionary<string, string>();

            // ToArray takes a snapshot, so Errors does not change with the source sequence.
            Errors = errors.ToArray();

            var synchronizationReferencePoints = new Dictionary<string, Point3D>();
            var synchronizationChainageValues = new Dictionary<double, Point3D>();
            // A copy of all reference points. Names used by valid points are removed below, so the
            // caller's dictionary stays untouched and what remains was never matched.
            var unusedReferencePoints = new Dictionary<string, Point3D>(allReferencePoints ?? new Dictionary<string, Point3D>());

            foreach (SynchronizationPoint syncPoint in _synchronizationPoints.Keys)
            {
                // Chainage points are keyed by chainage value and never counted against the named
                // reference points.
                if (syncPoint.Chainage.HasValue)
                {
                    if (syncPoint.ReferencePoint.HasValue)
                    {
                        synchronizationChainageValues.Add(syncPoint.Chainage.Value, syncPoint.ReferencePoint.Value);
                    }
                }
                else
                {
                    if (syncPoint.ReferencePoint.HasValue && !syncPoint.IsImuStartEndPoint) // to avoid duplicates (transition End and beginning epoch) in the list of UnusedRefPoints
                    {
                        synchronizationReferencePoints.Add(syncPoint.Identifier, syncPoint.ReferencePoint.Value);
                        unusedReferencePoints.Remove(syncPoint.Identifier);
                    }
                }
            }

            SynchronizationChainageValues = synchronizationChainageValues;
            SynchronizationReferencePoints = synchronizationReferencePoints;
            UnusedReferencePoints = unusedReferencePoints;
            NonPerpendicularReferencePointCoordinates = nonPerpendicularReferencePointCoordinates;
            PointMarker = pointMarker;

            List<TrackAnnotation> trackAnnotations = [];

            // Markers that do not project onto the track are skipped, as are marker types other
            // than a point or a left or right rail image.
            foreach (var point in pointMarker ?? [])
            {
                if (track.TryProject(true, point.Coordinate, true, out ITrackProjectionResult ti))
                {
                    switch (point.Type)
                    {
                        case TrackAnnotationType.Point:
                            // Each annotation is placed at the local station of the projection,
                            // not at the marker's raw coordinate.
                            trackAnnotations.Add(new TrackPointAnnotation(ti.LocalStation, point.Name, point.Code));
                            break;

                        case TrackAnnotationType.LeftRailImage:
                            trackAnnotations.Add(new TrackImageAnnotation(TrackAnnotationType.LeftRailImage, ti.LocalStation, point.Name, point.Code));
                            break;

                        case TrackAnnotationType.RightRailImage:
                            trackAnnotations.Add(new TrackImageAnnotation(TrackAnnotationType.RightRailImage, ti.LocalStation, point.Name, point.Code));
                            break;
                    }
                }
            }

            // Every valid named reference point is also annotated, with the code REF, provided it
            // projects onto the track.
            foreach ((string name, var point) in synchronizationReferencePoints)
            {
                if (track.TryProject(true, point, true, out ITrackProjectionResult ti))
                {
                    trackAnnotations.Add(new TrackPointAnnotation(ti.LocalStation, name, "REF"));
                }
            }

            // only publish the track annotation metadata when there's something to read.
            if (trackAnnotations.Count > 0 && !track.Metadata.GenericItems.OfType<TrackAnnotationMetadata>().Any())
            {
                // Runs only when the track has no TrackAnnotationMetadata yet, so building again
                // over the same track keeps the first set. Annotations are sorted by local station
                // so that readers see them in track order.
                track.Metadata.Add(new TrackAnnotationMetadata(trackAnnotations.OrderBy(TrackAnnotationSortBy).ToArray()));
            }
        }

        /// <summary>
        /// Sort key for annotations; types other than point and image get negative infinity and so
        /// sort before all others.
        /// </summary>
        private static double TrackAnnotationSortBy(TrackAnnotation annotation)
        {
            return annotation switch
            {
                TrackPointAnnotation pa => pa.LocalStation,
                TrackImageAnnotation ia => ia.LocalStation,
                _ => Double.NegativeInfinity
            };
        }

        /// <summary>The synchronization mode that was used to synchronize infrastructure with vehicle</summary>
        public SynchronizationMode Mode { get; }

        /// <summary>
        /// Stored as passed to Create and may be null; nothing in this type reads it.
        /// </summary>
        public IDictionary<string, Point3D> NonPerpendicularReferencePointCoordinates { get; }

        /// <summary>
        /// Gets the synchronization point count for this bspline track.
        /// </summary>
        /// <value>Natural number, or zero.</value>
        public int SynchronizationPointCount => _synchronizationPoints.Count;

        /// <summary>
        /// Returns the collection of valid synchronization points.
        /// </summary>
        /// <value>Synchronization point collection (possibly empty).</value>
        /// <remarks>
        /// This property gets a enumerable with all 'valid' synchronization points for this scan.
        /// Synchronization points that are present, but invalid, are added to the <see cref="Errors"/> property.
        /// </remarks>
        /// <example>
        /// The following code prints all valid synchronisation points and all invalid synchronisation points to the console.
        /// <code>
        /// var synchronizationPoints = track.SynchronizationPoints;
        /// Console.WriteLine($"ValidSynchronizationPoints, {synchronizationPoints.Count()} items:");
        /// foreach (var synchronisationPoint in synchronizationPoints)
        /// {
        ///     Console.WriteLine(@"    {0}", synchronisationPoint);
        /// }
        ///
        /// var errors = track.Errors;
        /// Console.WriteLine($"InvalidSynchronizationPoints, {errors.Count} items:");
        /// foreach (var errorSynchronizationPoint in errors)
        /// {
        ///     var errorDetails = errorSynchronizationPoint.SynchronizationPoint;
        ///     var reason = errorSynchronizationPoint.Reason;
        ///     Console.WriteLine(@"    {0}, reason: {1}", errorDetails, reason);
        /// }
        /// </code>
        /// </example>
        public SynchronizationPoint[] SynchronizationPoints => _synchronizationPoints.OrderBy(o => o.Value).Select(s => s.Key).ToArray();

        /// <summary>
        /// Never null: an empty map replaces a null one, and Translate then returns items
        /// unchanged.
        /// </summary>
        public Dictionary<string, string> EditPointNoMap { get; }
        /// <summary>
        /// Keyed by chainage value; each entry is the track centre at that chainage.
        /// </summary>
        public IReadOnlyDictionary<double, Point3D> SynchronizationChainageValues { get; }
        /// <summary>
        /// Named reference points that a valid synchronization point used, excluding IMU start and
        /// end points.
        /// </summary>
        public IReadOnlyDictionary<string, Point3D> SynchronizationReferencePoints { get; }
        /// <summary>
        /// Reference points given to Create that no valid named synchronization point used; empty
        /// when none were given.
        /// </summary>
        public IReadOnlyDictionary<string, Point3D> UnusedReferencePoints { get; }
        /// <summary>
        /// Raw markers as passed in, possibly null, including those that did not project onto the
        /// track.
        /// </summary>
        public PointMarker[] PointMarker { get; }

        /// <summary>
        /// Gets the synchronization point errors, or an empty collection if no error was encountered.
        /// </summary>
        /// <value>Synchronization point error collection.</value>
        /// <example>
        /// The following code prints all valid synchronisation points and all invalid synchronisation points to the console.
        /// <code>
        /// var synchronizationPoints = track.SynchronizationPoints;
        /// Console.WriteLine($"ValidSynchronizationPoints, {synchronizationPoints.Count()} items:");
        /// foreach (var synchronisationPoint in synchronizationPoints)
        /// {
        ///     Console.WriteLine(@"    {0}", synchronisationPoint);
        /// }
        ///
        /// var errors = track.Errors;
        /// Console.WriteLine($"InvalidSynchronizationPoints, {errors.Count} items:");
        /// foreach (var errorSynchronizationPoint in errors)
        /// {
        ///     var errorDetails = errorSynchronizationPoint.SynchronizationPoint;
        ///     var reason = errorSynchronizationPoint.Reason;
        ///     Console.WriteLine(@"    {0}, reason: {1}", errorDetails, reason);
        /// }
        /// </code>
        /// </example>
        public SynchronizationPointError[] Errors { get; }

        /// <summary>
        /// Returns a boolean flag indicating whether this bspline track has any errors (invalid synchronization points).
        /// </summary>
        /// <value><c>true</c> if any errors were found, otherwise <c>false</c>.</value>
        public bool HasErrors => Errors.Length != 0;

        /// <summary>
        /// Returns a boolean flag indicating whether this bspline track has any errors (invalid synchronization points).
        /// </summary>
        /// <returns><c>true</c> if no errors were found, otherwise <c>false</c>.</returns>
        public bool IsValid => Errors.Length == 0;

        /// <summary>
        /// The bspline track at the synchronized location.
        /// </summary>
        /// <value>B-Spline track.</value>
        public BSplineTrack Track { get; }

        /// <summary>
        /// Translates the given collection of <paramref name="items"/> using the substitution map <see cref="EditPointNoMap"/>, omitting null items.
        /// </summary>
        /// <param name="items">Collection of items.</param>
        /// <returns>Updated collection.</returns>
        public IEnumerable<ITrolleySynchronizationItem> TranslateTrolleySyncItems(IEnumerable<ITrolleySynchronizationItem> items)
        {
            // Runs lazily: translation happens while the caller enumerates, using the current
            // contents of EditPointNoMap.
            foreach (var item in items)
            {
                var translatedItem = Translate(item, EditPointNoMap);
                if (translatedItem != null)
                {
                    yield return translatedItem;
                }
            }
        }

        /// <summary>
        /// Reads a previously set chainage parameter in the given valid synchronization point.
        /// </summary>
        /// <remarks>
        /// If the given synchronization point is invalid (see <see cref="Errors"/>), an exception is thrown.
        /// </remarks>
        public double GetParametricLocation(SynchronizationPoint syncPoint)
        {
            // Only points stored as valid are found here; items listed in Errors are not.
            if (_synchronizationPoints.TryGetValue(syncPoint, out double t))
            {
                return t;
            }

            throw new ArgumentOutOfRangeException(nameof(syncPoint), "unknown sync point '" + syncPoint + "' (check the errors property for details)");
        }

        /// <summary>
        /// Computes an array of track parameters with the same linearised length as the include track.
        /// </summary>
        /// <returns>Array of track parameters.</returns>
        public double[] ComputeLinearizedKnotValues()
        {
            // Knot parameters of the local track, linearized per degree; the travel distance
            // methods walk the rail through them.
            return Track.LocalTrack.ComputeLinearizedKnotValues(LinearizationMode.PerDegree);
        }

        /// <summary>
        /// Computes the travel distance between the synchronization point at which trolley starts and the given sync point.
        /// </summary>
        /// <returns>A single travel distance.</returns>

        public double ComputeTravelDistance(SynchronizationPoint syncPoint, Side odometerRail)
        {
            // Approximates the distance by summing straight chords between rail points at
            // successive knots up to the anchor, then adding the partial chord to t. For knots 0,
            // 0.1, 0.2, 0.3 and t = 0.25, if the search yields anchor 2, the sum is d(0,0.1) +
            // d(0.1,0.2) + d(0.2,0.25).
            double t = GetParametricLocation(syncPoint);
            double[] t_n = ComputeLinearizedKnotValues();
            int anchor = ArrayUtils.BinarySearchIndexBefore(t_n, t);

            double totalLength = 0;

            // Distances are measured on the chosen rail's mid rail head, so in a curve the left
            // and right results differ.
            Point3D xiMinusOne = EvaluateAtParametric(t_n[0], odometerRail);
            for (int i = 1; i <= anchor; i++)
            {
                Point3D xiTrolley = EvaluateAtParametric(t_n[i], odometerRail);
                totalLength += Point3D.Distance(xiMinusOne, xiTrolley);
                xiMinusOne = xiTrolley;
            }
            {
                // The separate block only scopes this variable; it adds the last partial segment
                // from the anchor knot to t.
                Point3D xiTrolley = EvaluateAtParametric(t, odometerRail);
                totalLength += Point3D.Distance(xiMinusOne, xiTrolley);
            }
            return totalLength;
        }

        /// <summary>
        /// Returns a running total for each entry of linearizedKnots: entry 0 is always 0, and
        /// entry i is the chord sum up to knot i. The array needs at least one element, because
        /// index 0 is written unconditionally.
        /// </summary>
        public double[] ComputeTravelDistances(double[] linearizedKnots, Side odometerRail)
        {
            int linearizedKnotsCount = linearizedKnots.Length;
            double[] travelDistance = new double[linearizedKnotsCount];

            Point3D xiMinusOne = EvaluateAtParametric(linearizedKnots[0], odometerRail);
            double totalLength = 0;
            travelDistance[0] = 0;
            for (int i = 1; i < linearizedKnotsCount; i++)
            {
                Point3D xiTrolley = EvaluateAtParametric(linearizedKnots[i], odometerRail);
                totalLength += Point3D.Distance(xiMinusOne, xiTrolley);
                travelDistance[i] = totalLength;
                xiMinusOne = xiTrolley;
            }

            return travelDistance;
        }

        /// <summary>
        /// Evaluates the local track at t and returns the mid rail head of the odometer rail; any
        /// side other than left or right throws ArgumentOutOfRangeException.
        /// </summary>
        private Point3D EvaluateAtParametric(double t, Side odometerRail)
        {
            ILocalTrackInfo ti = Track.LocalTrack.EvaluateAtParametric(t);
            return odometerRail switch
               {
                   Side.LeftSide => ti.LeftRailAtMidOfRailHead,
                   Side.RightSide => ti.RightRailAtMidOfRailHead,
                   _ => throw new ArgumentOutOfRangeException(nameof(odometerRail), odometerRail, null)
               };
        }
    }
}
