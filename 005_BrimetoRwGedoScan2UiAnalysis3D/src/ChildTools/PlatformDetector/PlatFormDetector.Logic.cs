/*
 * Fits a platform edge near a user-picked point on a background thread, aligned to the given
 * track, then tests the find against the results already in the shared results list. A find beyond
 * the highest-station result must stay within the configured maximum gap, and one before the
 * lowest must stay within 5. Either must turn no more than 45 degrees from the neighbouring
 * segment. GetNextCoordinate uses the same list to tell which way the finds are running and
 * proposes a search point one sampling depth further on.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.PlatformDetection;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.PlatformDetector.ResultsList;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.PlatformDetector.Settings;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.PlatformDetector
{
    public class PlatformDetectionProcessor
    {
        private readonly PlatformDetectorSettings _settings;
        private readonly ResultsListViewModel _results;

        public PlatformDetectionProcessor(PlatformDetectorSettings settings, ResultsListViewModel results)
        {
            _settings = settings;
            _results = results;
        }

        /// <summary>
        /// Throws DataException when track is null. Both mirror transforms may be active at once,
        /// and the finder is disposed once the result is returned. A result that fails the line
        /// check keeps its data but gets the status LineIncompatible.
        /// </summary>
        public async Task<PlatformDetectionResult> DetectPlatformAsync(Point3D userSelectedPoint, PointCloud3DViewModel pointCloud, BSplineTrack track)
        {
            if (track == null)
                throw new DataException("No track to align Platform");

            PlatformDetectionResult result= null;
            var pointSets = pointCloud.PointCloudModels
                .Select(s => { return s.SdePointSet; })
                .ToArray();

            using (var finder = new PlatformFinder(pointSets, _settings.SelectedPlatform, _settings.SelectedOrientation, track))
            {
                if (_settings.MirrorMode)
                    finder.Geometry.AddTransformation(p => new Point2D(-p.X, p.Y));
                if (_settings.MirrorModeVertical)
                    finder.Geometry.AddTransformation(p => new Point2D(p.X, -p.Y));

                result = await PerformFitAsync(finder, userSelectedPoint);

                if (result != null && !CheckLineCompatibility(result))
                    result.Status = PlatFormDetectorIssue.LineIncompatible;
                return result;
            }
        }

        private async Task<PlatformDetectionResult> PerformFitAsync(PlatformFinder finder, Point3D userSelectedPoint)
        {
            // LongRunning asks the scheduler for a dedicated thread, so the fit runs off the
            // calling thread.
            return await Task.Factory.StartNew(() => finder.DetectPlatform(userSelectedPoint), TaskCreationOptions.LongRunning); ;
        }

        /// <summary>
        /// Returns Point3D.Undefined when there is no track, no stored result, or the stepped point
        /// cannot be projected.
        /// </summary>
        public Point3D GetNextCoordinate(BSplineTrack track, PlatformDetectionResult lastresult)
        {
            Point3D result = Point3D.Undefined;
            if (track == null || !_results.Results.Any())
                return result;
            var lastinfo = track.Project(false, lastresult.Origin, true);

            int factor = 1;
            if (_results.Results.Count > 1)
            {
                // If every listed result except the last has a higher internal station than the
                // last find, the search runs backwards and the step is negated. With a single
                // result it always steps forward.
                if (_results.Results.Take(_results.Results.Count - 1).All(p => p.Measurement.InternalStation > lastinfo.InternalStation))
                    factor = -1;
            }

            ITrackProjectionResult info;
            // Example: SamplingDepth 10 and factor -1 move the origin 10 units against the track's
            // forward direction before projecting.
            if (track.TryProject(false, lastresult.Origin + (double)factor * lastinfo.DirectionForward * _settings.SamplingDepth, true, out info))
            {
                var offset = lastinfo.MeasureOffset(lastinfo.TrackCenter, true, true);
                // The offset measured at the last projection is reapplied along its right and up
                // directions to the new track centre.
                result = info.TrackCenter + lastinfo.DirectionRight * offset.Lateral + lastinfo.DirectionUpwards * offset.Height;
            }
            return result;
        }

        /// <summary>
        /// With fewer than two stored results, any non-null find passes. Results are ordered by
        /// internal station, and a find from the lowest to the highest station inclusive is
        /// rejected.
        /// </summary>
        private bool CheckLineCompatibility(PlatformDetectionResult result)
        {
            if (result == null)
                return false;
            if (_results.Results.Count < 2)
                return true;
            var sortedresults = _results.Results.OrderBy(r => r.Measurement.InternalStation).ToList();
            var startStation = sortedresults.Last().Measurement.LocalStation;
            if (result.Chainage > startStation)
            {

                if (Math.Abs(AppSettings.Default.PlatformDetectorMaxGap - 100) < 0.00001)
                {
                    AppSettings.Default.PlatformDetectorMaxGap = 50;
                    AppSettings.Default.Save();
                }

                if (Math.Abs(result.Chainage - startStation) > AppSettings.Default.PlatformDetectorMaxGap)
                {
                    return false;
                }

                // Compares the segment between the two highest-station results with the step to
                // the new find, and fails on a turn above π/4.
                var dirLast = new Vector3D(sortedresults[sortedresults.Count - 2].Result, sortedresults[sortedresults.Count - 1].Result);
                var dirCurrent = new Vector3D(sortedresults[sortedresults.Count - 1].Result, result.Coordinates);
                if (dirLast.Angle(dirCurrent) > Math.PI / 4)
                {
                    return false;
                }
                return true;
            }

            var endStation = sortedresults.First().Measurement.LocalStation;
            if (result.Chainage < endStation)
            {
                // Example: with an end station of 100, chainage 95 passes and 94 fails.
                if (Math.Abs(result.Chainage - endStation) > 5)
                {
                    return false;
                }
                var dirLast = new Vector3D(sortedresults[1].Result, sortedresults[0].Result);
                var dirCurrent = new Vector3D(sortedresults[0].Result, result.Coordinates);
                if (dirLast.Angle(dirCurrent) > Math.PI / 4)
                {
                    return false;
                }
                return true;
            }
            return false;
        }
    }
}
