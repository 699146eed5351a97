/*
 * Fits a known ground coil outline to scan points around one seed position. FitPoint projects the
 * seed into the track-aligned system and shifts every scan point so the seed becomes the origin.
 * It then builds an ICP matcher from the geometry's raster and the shifted points, and refines it
 * in three stages. On success, the resulting rotation, translation and seed offset are applied to
 * Geometry in place, so the returned result and the geometry share one transformed state.
 * Construction failures and non-convergence become GroundCoilDetectorIssue codes with
 * correspondence 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Bellerio.GedoScanOfficeTool.Core;
using Brimeto.Rw.Core.PatternMatching;
using Brimeto.Rw.Core.VectorMath;
using log4net;
using Vector3D = Brimeto.Rw.Core.VectorMath.Vector3D;

namespace Brimeto.Bellerio.GedoScanOfficeTool.GedoScan2Core
{
    /// <summary>
    /// separated projection and matching of geometry points
    /// </summary>
    public class GroundCoilICPFit
    {
        /// <summary>
        /// Fits geometry points to cloud plane
        /// </summary>
        /// <param name="points"> cloud points</param>
        /// <param name="projection">only z axis that is used</param>
        /// <param name="geometry"> geometry points name and position</param>
        public GroundCoilICPFit(
            IEnumerable<Point3D> points,
            TrackPlaneProjection projection,
            GroundCoilGeometry geometry)
        {
            _projection = projection;
            Geometry = geometry;
            // Kept as given rather than copied, so a lazily evaluated sequence is enumerated again
            // on every FitPoint call.
            _referencePoints = points;
        }

        /// <summary>
        /// A successful FitPoint changes this object in place, so a second successful call stacks
        /// another transformation on top of the first.
        /// </summary>
        public GroundCoilGeometry Geometry { get; }

        public GroundCoilDetectionResult FitPoint(Point3D point)
        {
            // The projected seed becomes the origin of the fit; the scan points below are only
            // shifted by it, not projected.
            Point3D projectedReference = _projection.GetProjectionToXYZ(point);

            GroundCoilDetectorIssue issue = TryGetIcp(
                SourceToGeometrySystem(projectedReference, _referencePoints),
                out IterativeClosestPoint3D icp);

            // On a construction failure Geometry is left untouched and the correspondence is
            // reported as 0.
            if (issue != GroundCoilDetectorIssue.None)
                return new GroundCoilDetectionResult(_projection, issue, 0, Geometry);

            if (Iterate(icp))
            {
                // The lambda captures icp and adds the seed back, undoing the shift made before
                // fitting. With identity rotation, translation (0.1, 0, 0) and seed (5, 2, 0),
                // geometry point (0, 0, 0) maps to (5.1, 2, 0).
                Func<Point3D, Point3D> transformation = p => icp.Rotation * p + icp.Translation
                                                             + projectedReference;

                // Moves the raster and measurement points at once and composes this mapping onto
                // Geometry.Transformation.
                Geometry.AddTransformation(transformation);

                return new GroundCoilDetectionResult(_projection, GroundCoilDetectorIssue.None,
                    icp.Correspondence, Geometry);
            }
            else
            {
                // Geometry keeps its previous state when the last stage does not converge.
                return new GroundCoilDetectionResult(_projection, GroundCoilDetectorIssue.NotConverged,
                    0, Geometry);
            }
        }

        #region private methods

        /// <summary>
        /// Deferred iterator, so the subtraction runs only when the ICP constructor enumerates the
        /// sequence.
        /// </summary>
        private IEnumerable<Point3D> SourceToGeometrySystem(
            Point3D reference,
            IEnumerable<Point3D> points)
        {
            foreach (Point3D p in points)
                yield return p - reference;
        }

        private GroundCoilDetectorIssue TryGetIcp(IEnumerable<Point3D> points,
            out IterativeClosestPoint3D icp)
        {
            Logger.Info("Trying to create icp object");
            try
            {
                // The geometry raster goes in first and the shifted scan points second; the fit
                // starts from Identity rotation and zero translation, i.e. at the seed.
                icp = new IterativeClosestPoint3D(
                    Geometry.RasterPoints().ToArray(),
                    points,
                    Matrix3D.Identity,
                    Vector3D.Zero);
            }
            catch (ArgumentException e)
            {
                icp = null;

                // Causes are told apart only by exact message text, so any other wording falls
                // through to UnknownError.
                if (e.Message == "not enough reference points")
                {
                    Logger.Error("Less than 3 Scanpoints found");
                    return GroundCoilDetectorIssue.InsufficientScanPoints;
                }

                if (e.Message == "not enough source points")
                {
                    Logger.Error("Less than 3 points in geometry raster");
                    return GroundCoilDetectorIssue.NoGroundCoilGeometry;
                }

                // Only ArgumentException is caught; other exception types propagate out of
                // FitPoint.
                Logger.Error("Unknown Error");
                return GroundCoilDetectorIssue.UnknownError;
            }

            // Fix rotation if orientation is exact
            if (_projection.Orientation != GroundCoilOrientation.Free)
                icp.RotationIsFixed = true;

            Logger.Info("Successfull after " + icp.IterationCount + " iterations");
            return GroundCoilDetectorIssue.None;
        }

        /// <summary>
        /// Runs 15 then 10 fixed iterations, whose outcome is not checked, before the final stage
        /// of at most 100 iterations with tolerance 1e-10. Only that final stage decides success.
        /// </summary>
        private bool Iterate(IterativeClosestPoint3D icp)
        {
            // Approximate position with tolerant weighting function
            icp.WeightingFunction = CoarseWeighting;
            icp.IterateFixed(15);

            // Improve fit with tighter weighting function
            icp.WeightingFunction = IntermeadiateWeighting;
            icp.IterateFixed(10);

            icp.WeightingFunction = FineWeighting;
            return icp.IterateUntilConverged(100, 1e-10);
        }

        #endregion private methods

        #region private fields

        private static readonly ILog Logger = LogManager.GetLogger(typeof(GroundCoilICPFit));
        private readonly TrackPlaneProjection _projection;
        private readonly IEnumerable<Point3D> _referencePoints;
        /// <summary>
        /// Static, so every instance shares the same three weighting functions; the parameter drops
        /// from 0.7 to 0.04 to 0.01 across the stages.
        /// </summary>
        private static readonly Func<Point3D, Point3D, double> CoarseWeighting =
            IterativeClosestPoint3D.GaussianWeightingFunc(0.7);

        private static readonly Func<Point3D, Point3D, double> IntermeadiateWeighting =
            IterativeClosestPoint3D.GaussianWeightingFunc(0.04);

        private static readonly Func<Point3D, Point3D, double> FineWeighting =
            IterativeClosestPoint3D.GaussianWeightingFunc(0.01);

        #endregion private fields
    }
}
