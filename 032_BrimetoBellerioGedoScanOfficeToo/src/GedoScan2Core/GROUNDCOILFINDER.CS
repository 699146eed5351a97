using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Bellerio.GedoScanOfficeTool.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Sde;
using log4net;

namespace Brimeto.Bellerio.GedoScanOfficeTool.GedoScan2Core
{
  public class GroundCoilFinder : IDisposable
  {
    private readonly Cloud _points;
    private readonly GroundCoilOrientation _orientation;
    private readonly BSplineTrack _track;
    private static readonly ILog Logger = LogManager.GetLogger(typeof(GroundCoilFinder));

    public GroundCoilGeometry Geometry { get; }

    public GroundCoilFinder(IMergeablePointSet[] points, GroundCoilGeometry geometry, GroundCoilOrientation orientation, BSplineTrack track)
    {
      Geometry = geometry.Clone();
      _points = new Cloud(points, null, 0);
      _orientation = orientation;
      _track = track;
    }

    public GroundCoilDetectionResult DetectGroundCoil(Point3D pickingresult)
    {
      ITrackProjectionResult smr;

      if (!_track.TryProject(false, pickingresult, true, out smr))
      {
        return new GroundCoilDetectionResult(null, GroundCoilDetectorIssue.NoRailGeometry, 0, null);
      }

      var projection = new TrackPlaneProjection(smr, _orientation);

      using (var filter = GetBoxFilter(pickingresult, projection.System))
      {
        var projectedPoints = ProjectedPoint(projection, filter).ToList();
        Logger.InfoFormat("Trying to match Point clouds with {0} points in raster and {1} points in extracted box", projectedPoints.Count(), Geometry.RasterPoints().Count());

        if (!projectedPoints.Any())
        {
          return new GroundCoilDetectionResult(projection, GroundCoilDetectorIssue.InsufficientScanPoints, 0, null);
        }

        var fit = new GroundCoilICPFit(projectedPoints, projection, Geometry.Clone());

        return fit.FitPoint(pickingresult);
      }
    }

    private IEnumerable<Point3D> ProjectedPoint(TrackPlaneProjection projection, FilterByBox filter)
    {
      foreach (var points in filter.EnumeratePoints3D(_points))
      {
        foreach (var point in points)
        {
          yield return projection.GetProjectionToXYZ(point);
        }
      }
    }

    private FilterByBox GetBoxFilter(Point3D pickingresult, CoordinateSystem3D system)
    {
      var size = Geometry.GetSize();
      var sizeplanar = new[]{size[0] - size[1], size[2] - size[3]};

      var s = 2 * Math.Sqrt(sizeplanar[0] * sizeplanar[0] + sizeplanar[1] * sizeplanar[1]);
      Vector3D axis1 = s * system.Axis1;
      Vector3D axis2 = s * system.Axis2;
      Vector3D axis3 = 0.1 * system.Axis3;
      var origin = pickingresult - .5 * (axis1 + axis2 + axis3);
      return SdeFactory.CreateFilterByBox(origin.ToArray(), axis1.ToArray(), axis2.ToArray(), axis3.ToArray());
    }

    public void Dispose()
    {
      _points.Dispose();
    }
  }
}
