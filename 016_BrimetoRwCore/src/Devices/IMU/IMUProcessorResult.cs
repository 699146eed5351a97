/*
 * Wraps the outcome of one processing run: the track, its statistics and the preprocessing it came
 * from. On a preview result, a checkerboard projection on the track can be turned into a distant
 * reference point tied to a global coordinate. A list of such points can then be fed into
 * CopyAndContinueWithDistantRefPoints. That method works on a copy of the processed data, inserts
 * each reference point's sample and runs the synchronized trajectory, so the preview result stays
 * usable.
 */
using System;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.Track;
using System.Collections.Generic;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.Devices.IMU.Processing.Internal;
using System.Linq;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Interpolation.Functions;

namespace Brimeto.Rw.Core.Devices.IMU
{
  public sealed class IMUProcessorResult
  {
    internal IMUProcessorResult(IMUProcessorData processedData, IMUPreprocessing preprocessingResult, IMUTrack imuTrack, IMUStatistics statistics)
    {
      this._processedData = processedData ?? throw new ArgumentNullException(nameof(processedData));
      this._preprocessingResult = preprocessingResult ?? throw new ArgumentNullException(nameof(preprocessingResult));
      this.IMUTrack = imuTrack ?? throw new ArgumentNullException(nameof(imuTrack));
      this.Statistics = statistics ?? throw new ArgumentNullException(nameof(statistics));
    }

    /// <summary>
    /// This is judged from the preprocessing captured at construction, so it stays fixed even if
    /// the processed data later gets a new one.
    /// </summary>
    public bool IsPreviewTrajectory => this._preprocessingResult.DistantReferencePoints.Length == 0;
      

    public IMUTrack IMUTrack { get; }

    public MeasuredImuPoint[] MeasuredPoints => this.IMUTrack.MeasuredPoints;

    public DistantReferencePoint[] DistantReferencePoints => this._preprocessingResult.DistantReferencePoints;

    public IMUStatistics Statistics { get; }


    /// <summary>
    /// The idea is to measure a marker (2x2 checkerboard 20x20 cm => marker) with a gun/the target is calculated later again.
    /// 
    /// Then we have a global position of a point on our IMU track and can determine a global ref point.
    /// 
    /// </summary>
    /// <param name="checkerboardProjection"></param>
    /// <param name="ptNo"></param>
    /// <param name="globalRefPoint"></param>
    /// <returns></returns>
    public DistantReferencePoint CreateDistantRefPointFromCheckerBoardProjection(ILocalTrackPlaneProjectionResult checkerboardProjection, string ptNo, Point3D globalRefPoint)
    {
      if (!IsPreviewTrajectory)
        throw new InvalidOperationException("only valid on preview trajectory without ref points");

      var imuTrack = this.IMUTrack;

      var fixedSide = imuTrack.FixedSide;
      // Only a left fixed side is handled; any other side throws before any offset is measured.
      if (fixedSide != Side.Left)
        throw new NotSupportedException(fixedSide.ToString());

      CoordinateOffset3D offset = checkerboardProjection.MeasureOffsetForImuDataProcessor(fixedSide);

      // The projection's spline parameter is converted to an odometer reading, which is then
      // looked up in the samples by unmodified odometer. The search needs the samples sorted by
      // that value.
      double calcOdometerByParameter = imuTrack.ConvertParametricLocationToOdometer(checkerboardProjection.ParametricSplineLocation);

      var d = _processedData.ImuData;

      int bisearchResult = d.BinarySearch(calcOdometerByParameter, s => s.UnmodifiedOdometer);
      TrolleyIMUDataPoint imuData;
      // On an exact hit the sample's time stamp and gauge are kept, while the orientation and rail
      // edge come from the projection.
      if (bisearchResult >= 0)
      {
        imuData = d[bisearchResult];

        imuData = new TrolleyIMUDataPoint(
           imuData.TimeStamp, calcOdometerByParameter, imuData.UnmodifiedOdometer,
           imuData.Gauge,
           checkerboardProjection.DirectionForward,
           checkerboardProjection.DirectionRight,
           checkerboardProjection.DirectionUpwards,
           checkerboardProjection.LeftRailAtInnerEdge);

      }
      else
      {
        TrolleyIMUDataPointInterpolation.GetPairFromNegativeBinarySearchIndex(d, bisearchResult, out TrolleyIMUDataPoint before, out TrolleyIMUDataPoint after);

        // do some linear interpolation to get an IMU data point
        double x = calcOdometerByParameter;
        // Example: x0 = 10, x1 = 12 and x = 10.5 give a weight of 0.25, so time stamps 100 and 104
        // interpolate to 101.
        double x0 = before.UnmodifiedOdometer;
        double x1 = after.UnmodifiedOdometer;

        imuData = new TrolleyIMUDataPoint(
           LinearInterpolation.Interpolate(x, x0, x1, before.TimeStamp, after.TimeStamp),
           calcOdometerByParameter,
           LinearInterpolation.Interpolate(x, x0, x1, before.UnmodifiedOdometer, after.UnmodifiedOdometer),
           LinearInterpolation.Interpolate(x, x0, x1, before.Gauge, after.Gauge),
           checkerboardProjection.DirectionForward,
           checkerboardProjection.DirectionRight,
           checkerboardProjection.DirectionUpwards,
           checkerboardProjection.LeftRailAtInnerEdge);
      }

      return new DistantReferencePoint(ptNo, imuData, offset.Lateral, offset.Station, offset.Height, globalRefPoint);
    }





    public IMUProcessorResult CopyAndContinueWithDistantRefPoints(IMUProcessorSettings settings, IList<DistantReferencePoint> distantReferencePoints, IProgress<int> progressCallback, System.Threading.CancellationToken ct)
    {
      if (distantReferencePoints == null || distantReferencePoints.Count == 0)
        throw new ArgumentNullException("distantReferencePoints");

      if (!IsPreviewTrajectory)
        throw new InvalidOperationException();

      // Working on a copy leaves this result and its data in the preview state, so it can be
      // continued again with other points.
      var preprocessorDataCopy = _processedData.Copy();

      var data = preprocessorDataCopy.ImuData;

      // insert synchronized IMU data from prisms
      foreach (var item in distantReferencePoints)
      {
        ReplaceOrInsert(data, item.IMUData);
      }

      return preprocessorDataCopy.GlobalTrajectory(settings, distantReferencePoints, progressCallback, ct);
    }

    private static void ReplaceOrInsert(List<TrolleyIMUDataPoint> data, TrolleyIMUDataPoint x)
    {
      // Keeps the list ordered by time stamp. An equal time stamp is replaced; otherwise the
      // complement of the negative result is the insertion index. For example, time stamps 1, 2, 4
      // and a new 3 give ~idx = 2, yielding 1, 2, 3, 4.
      int idx = data.BinarySearch(x.TimeStamp, s => s.TimeStamp);

      if (idx >= 0)
        data[idx] = x;
      else
      {
        idx = ~idx; // complement
        data.Insert(idx, x);
      }
    }

    private readonly IMUProcessorData _processedData;
    private readonly IMUPreprocessing _preprocessingResult;
  }
}
