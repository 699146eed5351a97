/*
 * Holds one platform detection outcome: a status, a confidence and the fitted shape. It maps the
 * shape's 2D points back into 3D through the track-plane projection. The constructor downgrades an
 * OK status when the projection or shape is missing.
 */
using System.Collections.Generic;
using Brimeto.Rw.Core.PatternMatching.Objects;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.GedoScan2.Core.PlatformDetection
{
    public class PlatformDetectionResult
    {
        public PlatFormDetectorIssue Status { get; set; }
        public double Confidence { get; }
        public PlatformGeometry Shape { get; }
        private readonly TrackPlaneProjection _projection;

        public PlatformDetectionResult(
            TrackPlaneProjection projection, 
            PlatFormDetectorIssue status, 
            double confidence, 
            PlatformGeometry shape)
        {
            Status = status;
            // Checked in this order: if both are null, `UnknownError` is set first and the shape
            // check no longer applies.
            if(projection == null && Status == PlatFormDetectorIssue.OK)
                Status = PlatFormDetectorIssue.UnknownError;
            if(shape == null && Status == PlatFormDetectorIssue.OK)
                Status = PlatFormDetectorIssue.NoPlatformGeometry;
            _projection = projection;
            Confidence = confidence;
            Shape = shape;
        }

        /// <summary>
        /// Maps the shape's point of interest through its own transformation, then out of the track
        /// plane into 3D; yields `Point3D.Undefined` when either part is missing.
        /// </summary>
        public Point3D Coordinates => Shape != null && _projection != null
            ? _projection.Get3DCoortinate(Shape.Transformation(Shape.PointOfInterest))
            : Point3D.Undefined;
        public Point3D Origin => Shape != null && _projection != null
            ? _projection.Get3DCoortinate(Shape.Transformation(new Point2D(0.0, 0.0)))
            : Point3D.Undefined;
        public double Chainage => _projection?.Chainage ?? 0.0;

        /// <summary>
        /// Has no null guard, unlike the properties above, so call it only when both `Shape` and
        /// the projection are set.
        /// </summary>
        public IEnumerable<Point3D> RasterPoints3D()
        {
            foreach (var rasterPoint in Shape.RasterPoints())
            {
                yield return _projection.Get3DCoortinate(rasterPoint);
            }
        }
    }
}
