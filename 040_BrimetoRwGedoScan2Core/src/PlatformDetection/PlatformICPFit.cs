/*
 * Fits a platform edge shape to scan points near one 3D position and records the fitted placement
 * on the shared PlatformGeometry. FitPoint projects the position into the track plane and shifts
 * the scan points by it so the geometry is matched around the origin. It then runs a 2D iterative
 * closest point fit through three stages, from coarse to fine. A failure returns a result with an
 * issue code and a correspondence of zero, and leaves Geometry untouched. A success appends a
 * transformation that maps geometry points back into the projection frame.
 */
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.PatternMatching;
using Brimeto.Rw.Core.PatternMatching.Objects;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.GedoScan2.Core.PlatformDetection
{
	public class PlatformICPFit
	{
		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof (PlatformICPFit));

		/// <summary>
		/// Enumerated lazily through SourceToGeometrySystem each time the fit reads the scan
		/// points, so the points are shifted during the fit and the stored set is never modified.
		/// </summary>
		private readonly IEnumerable<Point2D> _referencePoints;
		private readonly TrackPlaneProjection _projection;

		/// <summary>
		/// Weighting functions for the three fit stages, built with a decreasing Gaussian parameter
		/// (0.5, 0.04, 0.007) so later stages respond to fewer, closer point pairs.
		/// </summary>
		private static readonly System.Func<Point2D, Point2D, double> CoarseWeighting = IterativeClosestPoint2D.GaussianWeightingFunc(0.5);
		private static readonly System.Func<Point2D, Point2D, double> IntermeadiateWeighting = IterativeClosestPoint2D.GaussianWeightingFunc(0.04);
		private static readonly System.Func<Point2D, Point2D, double> FineWeighting = IterativeClosestPoint2D.GaussianWeightingFunc(0.007);

		public PlatformICPFit(IEnumerable<Point2D> points, TrackPlaneProjection projection, PlatformGeometry geometry)
		{
			_projection = projection;
			Geometry = geometry;
			_referencePoints = points;
		}

		public PlatformGeometry Geometry { get; }

		public PlatformDetectionResult FitPoint(Point3D point)
		{
			Point2D projectedReference = _projection.GetProjectionToXY(point);

			IterativeClosestPoint2D icp;
			var issue = TryGetIcp(SourceToGeometrySystem(projectedReference, _referencePoints), out icp);
			if (issue != PlatFormDetectorIssue.None)
			{
				return new PlatformDetectionResult(_projection, issue, 0, Geometry);
			}
			if (Iterate(icp))
			{
				// The fit ran on points shifted by -projectedReference, so adding it back places
				// the rotated and translated geometry at the scanned position.
				Geometry.AddTransformation(p => icp.Rotation * p + icp.Translation + projectedReference);
				return new PlatformDetectionResult(_projection, PlatFormDetectorIssue.None, icp.Correspondence, Geometry);
			}
			return new PlatformDetectionResult(_projection, PlatFormDetectorIssue.NotConverged, 0, Geometry);
		}

		/// <summary>
		/// <para/>Returns a set where the points are translated by -<paramref name="reference"/>
		/// </summary>
		private IEnumerable<Point2D> SourceToGeometrySystem(Point2D reference, IEnumerable<Point2D> points)
		{
			foreach (var p in points)
			{
				yield return p - reference;
			}
		}

		private PlatFormDetectorIssue TryGetIcp(IEnumerable<Point2D> points, out IterativeClosestPoint2D icp)
		{
			Logger.Info("Trying to create icp object");
			try
			{
				// The geometry raster is passed first and the shifted scan points second, both
				// starting from the identity rotation and zero translation.
				icp = new IterativeClosestPoint2D(Geometry.RasterPoints().ToArray(), points, Matrix2D.Identity, Vector2D.Zero);
			}
			catch (System.ArgumentException e)
			{
				icp = null;
				// The issue code depends only on the exception message text, so "not enough
				// reference points" is reported as too few scan points and "not enough source
				// points" as a missing geometry raster.
				if (e.Message == "not enough reference points")
				{
					Logger.Error("Less than 3 Scanpoints found");
					return PlatFormDetectorIssue.InsufficientScanPoints;
				}
				if (e.Message == "not enough source points")
				{
					Logger.Error("Less than 3 points in geometry raster");
					return PlatFormDetectorIssue.NoPlatformGeometry;
				}
				Logger.Error("Unknown Error");
				return PlatFormDetectorIssue.UnknownError;
			}
			// For every orientation other than Free the rotation is held, so only the translation
			// is fitted.
			if (_projection.Orientation != PlatformOrientation.Free)
			{
				icp.RotationIsFixed = true;
			}
			Logger.Info($"Successfull after {icp.IterationCount} iterations");
			return PlatFormDetectorIssue.None;
		}

		/// <summary>
		/// Runs 8 coarse and 6 intermediate iterations whatever their outcome, then up to 100 fine
		/// iterations with a 0.01 limit; only the convergence of this last stage decides success.
		/// </summary>
		private bool Iterate(IterativeClosestPoint2D icp)
		{
			icp.WeightingFunction = CoarseWeighting;
			icp.IterateFixed(8);
			icp.WeightingFunction = IntermeadiateWeighting;
			icp.IterateFixed(6);
			icp.WeightingFunction = FineWeighting;
			return icp.IterateUntilConverged(100, 0.01);
		}
	}
}
