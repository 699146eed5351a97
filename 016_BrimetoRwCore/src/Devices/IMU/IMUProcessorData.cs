/*
 * Holds the inertial samples, measurement lines, reference gauge and cant base of one survey, and
 * runs the processing on them in a fixed order. PreprocessData may run only once per instance and
 * stores its result in _preprocessing. PreviewTrajectory runs it with no reference points, which
 * leaves the instance in the preview state. The internal GlobalTrajectory requires that state: it
 * aligns the samples to distant reference points, replaces the stored preprocessing and rebuilds
 * the track and statistics. Copy carries over the preprocessing, so a preview can be continued
 * without touching the original.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.Devices.IMU.Processing.Internal;
using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.Core.VectorMath;
using System.Threading;
using Brimeto.Rw.Core.Track;

namespace Brimeto.Rw.Core.Devices.IMU
{
  public sealed class IMUProcessorData
  {
    public IMUProcessorData(double referenceGauge, double cantBase, IMUMeasurementLineInfo line, IEnumerable<TrolleyIMUDataPoint> data) :
      this(referenceGauge, cantBase, new[] { line }, data)
    {
    }


    public IMUProcessorData(double referenceGauge, double cantBase, IList<IMUMeasurementLineInfo> lines, IEnumerable<TrolleyIMUDataPoint> data)
    {
      ReferenceGauge = referenceGauge;
      CantBase = cantBase;

      var arr = lines?.ToArray();
      Lines = arr ?? throw new ArgumentNullException("lines");

      if (Lines.Length == 0)
        throw new ArgumentException(lines.ToString(), "lines");


      // A List argument is kept as is rather than copied, so the caller and this object share it;
      // other sequences are materialized into a new list.
      var list = data as List<TrolleyIMUDataPoint>;
      if (list != null)
        ImuData = list;
      else
        ImuData = new List<TrolleyIMUDataPoint>(data);

      if (ImuData.Count == 0)
        throw new ArgumentException(ImuData.ToString(), "data");
    }


    public double ReferenceGauge { get; }
    public double CantBase { get; }
    public IMUMeasurementLineInfo[] Lines { get; }
    public List<TrolleyIMUDataPoint> ImuData { get; }


    /// <summary>
    /// For a preview, the track is calculated without reference points.
    /// 
    /// The Brimeto IMU device is not very accurate at the beginning and the end of
    /// a survey.
    /// 
    /// A classical use case is then to determine these points ("reference points") 
    /// in a certain distance from the IMU data start & end by a checkerboard measurement.
    /// </summary>
    /// <param name="settings"></param>
    /// <param name="progressCallback"></param>
    /// <param name="ct"></param>
    /// <returns></returns>
    public IMUProcessorResult PreviewTrajectory(IMUProcessorSettings settings, IProgress<int> progressCallback, CancellationToken ct)
    {
      // no reference points in case of a preview
      var refPoints = Array.Empty<IMUReferencePointInfo>();
      
      // Preprocessing runs only once per instance, so a second preview call on the same object
      // throws.
      var pp = this.PreprocessData(refPoints, progressCallback, ct);
      // On cancellation the instance still holds an empty preprocessing and cannot be processed
      // again.
      if (ct.IsCancellationRequested)
        return null;

      var nominalSampleInterval = settings.IMUTrackPointMinDistance;

      // The track is built from all samples plus the valid points found by preprocessing, with the
      // minimum point distance as the nominal sample interval.
      var track = IMUTrack.Create(this.ImuData, pp.ValidPoints, nominalSampleInterval, this.ReferenceGauge, this.CantBase);
      
      progressCallback.Report(99);

      // Passing no synchronization keeps the single default line statistic over all valid points.
      var stats = CreateStatistics(null);

      progressCallback.Report(100);

      return new IMUProcessorResult(this, pp, track, stats);
    }


    public IMUProcessorResult GlobalTrajectory(IMUProcessorSettings settings, IMUReferencePointInfo[] referencePoints, IProgress<int> progressCallback, CancellationToken ct)
    {
      // used when global reference points are available:
      // - preview trajectory
      // - identification of markers per checkerboard projection => checker to global 


      if (referencePoints == null || referencePoints.Length == 0)
        throw new ArgumentNullException("referencePoints");

      var preprocessingResult = this.PreprocessData(referencePoints, progressCallback, ct);
      if (ct.IsCancellationRequested)
        return null;

      var refPoints = preprocessingResult.DistantReferencePoints;
      if (refPoints.Length != referencePoints.Length)
        throw new InvalidDataException();

      // The internal overload adds the reference points to a preview state, so the preprocessing
      // is kept without them.
      this._preprocessing = new IMUPreprocessing(preprocessingResult.ImuDataFrequency, preprocessingResult.Levelings,
        preprocessingResult.Calibration, preprocessingResult.ValidPoints, preprocessingResult.InvalidPoints, null);

      return GlobalTrajectory(settings, refPoints, progressCallback, ct);
    }
    

    private IMUPreprocessing _preprocessing;

    public IMUProcessorData Copy()
    {
      var d = this.ImuData;
      var copy = new List<TrolleyIMUDataPoint>(d.Count);
      // Each sample is rebuilt as a new TrolleyIMUDataPoint in a new list, so inserting into or
      // replacing items in the copy's list does not alter this instance's list.
      copy.AddRange(d.Select(item => new TrolleyIMUDataPoint(item, item.Position)));

      // Carrying the preprocessing over lets the copy skip PreprocessData, which may run only
      // once. Without it, the copy would fail the preview check in the internal GlobalTrajectory.
      var pp = this._preprocessing != null ? new IMUPreprocessing(this._preprocessing) : null;

      return new IMUProcessorData(ReferenceGauge, CantBase, Lines, copy) {_preprocessing = pp};
    }


    private bool IsPreprocessed()
    {
      return this._preprocessing != null;
    }


    private bool IsPreviewTrajectory()
    {
      return this._preprocessing != null && this._preprocessing.DistantReferencePoints.Length == 0;
    }

    private IMUPreprocessing PreprocessData(IMUReferencePointInfo[] refPoints, IProgress<int> progressCallback, CancellationToken ct)
    {
      if (this.ImuData.Count == 0)
        throw new ArgumentException("invalid IMU data");

      if (this.IsPreprocessed())
        throw new InvalidOperationException("data is already processed");

      var preprocessingResult = IMUPreprocessing.Run(this, refPoints, progressCallback, ct);

      // A null result or a cancellation still stores an empty placeholder, which marks the
      // instance as processed.
      if (preprocessingResult == null || ct.IsCancellationRequested)
      {
        preprocessingResult = new IMUPreprocessing(0, null, null, null, null, null);
      }

      this._preprocessing = preprocessingResult;
      return preprocessingResult;
    }


    internal IMUProcessorResult GlobalTrajectory(IMUProcessorSettings settings, IList<DistantReferencePoint> distantReferencePoints, IProgress<int> progressCallback, CancellationToken ct)
    {
      // Only a preview state can be synchronized, which is why callers continue from a Copy of the
      // preview data.
      if (!IsPreviewTrajectory())
      {
        throw new InvalidOperationException("not a preview trajectory");
      }

      if (distantReferencePoints == null || distantReferencePoints.Count == 0)
        throw new ArgumentNullException("distantReferencePoints");


      if (ct.IsCancellationRequested)
        return null;

      // first, create sync information that allows to calculate the synced IMU trajectory 
      var sync = new DistantReferencePointSynchronization(distantReferencePoints);

      // apply synchonisation to IMU data 
      sync.TransformData(ImuData);

      // replace the trajectory of preview with synchronized trajectory based upon the reference data
      this._preprocessing = new IMUPreprocessing(this._preprocessing, distantReferencePoints);


      if (ct.IsCancellationRequested)
        return null;

      // Progress jumps to 80 here because preprocessing already happened during the preview; 99
      // follows the track and 100 the statistics.
      progressCallback.Report(80);

      var nominalSampleInterval = settings.IMUTrackPointMinDistance;

      // sync the IMU data 
      var trackNew = IMUTrack.Create(this.ImuData, this._preprocessing.ValidPoints, nominalSampleInterval, this.ReferenceGauge, this.CantBase);

      progressCallback.Report(99);

      var stats = CreateStatistics(sync);

      progressCallback.Report(100);


      return new IMUProcessorResult(this, this._preprocessing, trackNew, stats);

    }

    private IMUStatistics CreateStatistics(DistantReferencePointSynchronization sync)
    {
      // Statistics need a preprocessing result, so calling this before PreprocessData throws.
      var pp = this._preprocessing ?? throw new InvalidOperationException();

      // The default is one line statistic with an identity matrix over all valid points.
      var lineStats = new IMULineStatistics(Matrix3D.Identity, 1, pp.ValidPoints);

      // Only the first leveling is passed; it is the default value when there are none.
      var stats = new IMUStatistics(
        this.ImuData,
        pp.ImuDataFrequency,
        pp.Calibration,
        pp.Levelings.FirstOrDefault(),
        lineStats,
        pp.InvalidPoints,
        pp.ValidPoints
        );

      if (sync == null || sync.Connections.Length == 0)
        return stats;

      // With a synchronization, the default line statistic is replaced by the entries the
      // synchronization enumerates.
      stats.LineStatistics.Clear();

      foreach (var ls in sync.EnumerateLineStatistics())
        stats.LineStatistics.Add(ls);

      return stats;
    }
  }
}
