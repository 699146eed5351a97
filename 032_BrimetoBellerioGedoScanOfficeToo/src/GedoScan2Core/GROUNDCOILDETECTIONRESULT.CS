using System;
using System.Collections.Generic;
using Brimeto.Bellerio.GedoScanOfficeTool.Core;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Bellerio.GedoScanOfficeTool.GedoScan2Core
{
  public class GroundCoilDetectionResult
  {
    private readonly TrackPlaneProjection _projection;
    public GroundCoilDetectorIssue Status { get; set; }
    public double Confidence { get; }
    public GroundCoilGeometry Shape { get; }

    public GroundCoilDetectionResult(TrackPlaneProjection projection,GroundCoilDetectorIssue status,Double confidence,GroundCoilGeometry shape)
    {
      Status = status;
      Confidence = confidence;
      Shape = shape;
      _projection = projection;
      if(projection == null && Status == GroundCoilDetectorIssue.None) Status = GroundCoilDetectorIssue.UnknownError;
      if(shape == null && Status == GroundCoilDetectorIssue.None) Status = GroundCoilDetectorIssue.NoGroundCoilGeometry;
    }

    public Point3D Coordinates
    {
      get
      {
        if (Shape == null) return Point3D.Undefined;

        if (_projection == null) return Point3D.Undefined;

        return _projection.Get3DCoortinate(Shape.Transformation(Shape.PointOfInterest));
      }
    }

    public double Chainage
    {
      get { return _projection != null ? _projection.Chainage : 0; }
    }

    public IEnumerable<Point3D> RasterPoints3D()
    {
      foreach (var point in Shape.RasterPoints())
      {
        yield return _projection.Get3DCoortinate(point);
      }
    }

    public IEnumerable<(string, Point3D)> MeasurementPointsPoint3D()
    {
      foreach (var point in Shape.MeasurementPoints)
      {
        yield return (point.Item1, _projection.Get3DCoortinate(point.Item2));
      }
    }
  }
}
