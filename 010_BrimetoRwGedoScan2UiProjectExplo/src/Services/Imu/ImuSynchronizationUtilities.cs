/*
 * Pairs start, end and sync points from an inertial track with trolley scan synchronization points
 * by point number, and uses them to validate odometer agreement and to build hard-synchronized
 * spline tracks. CheckStartStopPoints judges raw imported data and recomputes IMU odometers from
 * raw MLine points. ConstructPrimitiveTrackWithSyncPoints builds a track anchored only at the
 * matched start and end. CreateBSplineTrackWithReferencePoints takes such a track, keeps its first
 * and last sync points and adds every reference point as a further sync point. The pairing helpers
 * shared by these paths change the passed TrolleyData through FilterTrolleyData.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using Brimeto.Rw.Core.Devices.IMU;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.Devices.Trolleys;
using Brimeto.Rw.Core.Devices.Trolleys.Sensors;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.Core.Track.Metadata.Generic.Annotations;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.Synchronization;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.IO.BinaryStreams.Scans;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.IO.Trolley.Items;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Localization;
using T3D = Brimeto.Rw.Core.VectorMath.Point3D;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services.Imu
{
  public static class ImuSynchronizationUtilities
  {
    private static readonly ILog Logger = LogManager.GetLogger(nameof(ImuSynchronizationUtilities));

    /// <summary>
    /// The first and last sync items must be TrolleySynchronizationPoint, or the casts throw. The
    /// method returns null after showing an error dialog when a reference point id equals the start
    /// or end point number.
    /// </summary>
    public static BSplineTrackWithSyncPoints CreateBSplineTrackWithReferencePoints(BSplineTrackWithSyncPoints primalTrackWithSyncPoints, IMUTrack primalTrack, IMUDataProcessor processor)
    {
      var scanStart = (TrolleySynchronizationPoint) primalTrackWithSyncPoints.SynchronizationPoints.First().Item;
      var scanEnd = (TrolleySynchronizationPoint) primalTrackWithSyncPoints.SynchronizationPoints.Last().Item;

      var scanPoints = new List<ITrolleySynchronizationItem>(new TrolleySynchronizationPoint[] {scanStart, scanEnd});

      // Prefers the last SyncStart with the scan start's number and falls back to a plain Start.
      // First and Last throw when neither exists, so a matching IMU point is required at both
      // ends.
      var imuStart =
        processor.MeasuredPoints.LastOrDefault(l => l.Type == MeasurementPointType.SyncStart && l.PointNo == scanStart.PointNumber) ??
        processor.MeasuredPoints.First(f => f.Type == MeasurementPointType.Start && f.PointNo == scanStart.PointNumber);
      var imuEnd =
        processor.MeasuredPoints.LastOrDefault(l => l.Type == MeasurementPointType.SyncEnd && l.PointNo == scanEnd.PointNumber) ??
        processor.MeasuredPoints.Last(l => l.Type == MeasurementPointType.End && l.PointNo == scanEnd.PointNumber);

      // Shifts IMU odometer onto the trolley scale at the start. For example, scan start 100.0 m
      // and IMU start 2.5 m give an offset of 97.5 m.
      var odometerOffset = scanStart.Odometer - imuStart.Odometer;

      var definitionPoints = new Dictionary<string, T3D>
        {{imuStart.PointNo, processor.IMUTrack.EvaluateAtMeasuredPoint(imuStart).TrackCenter}, {imuEnd.PointNo, processor.IMUTrack.EvaluateAtMeasuredPoint(imuEnd).TrackCenter}};

      // Built from the prior track's sync points, it lets IMU2TrolleyOdometer map trolley
      // odometers back to parametric track locations.
      var correction = new OdometerCorrection(primalTrackWithSyncPoints.SynchronizationPoints, primalTrackWithSyncPoints);
      var additionalReferencePointTruth = new Dictionary<string, T3D>();
      foreach (var referencePoint in processor.ReferencePoints)
      {
        // Reference ids share one key space with the start and end numbers. Two reference points
        // with the same id make Dictionary.Add throw ArgumentException instead of reaching this
        // check.
        if (definitionPoints.ContainsKey(referencePoint.Id))
        {
          Logger.ErrorFormat("Reference point has the same name ({0}) as start or end point", referencePoint.Id);
          Dialogs.Show(Localizer.Get("SynchronizationSettingsDialog/SyncPointNameError"), Localizer.Get("SynchronizationSettingsDialog/PointDuplicationErrorHeader"), MessageBoxImage.Error);
          return null;
        }

        // Each reference point adds three things: a definition at the track centre at its
        // unmodified IMU odometer, a scan point at the equivalent trolley odometer, and its
        // ReferencePoint value as truth.
        definitionPoints.Add(referencePoint.Id, processor.IMUTrack.EvaluateAtOdometer(referencePoint.IMUData.UnmodifiedOdometer).TrackCenter);
        scanPoints.Add(new TrolleySynchronizationPoint(referencePoint.Id, 0, IMU2TrolleyOdometer(referencePoint.IMUData.UnmodifiedOdometer, correction, odometerOffset, primalTrack)));
        additionalReferencePointTruth.Add(referencePoint.Id, referencePoint.ReferencePoint);
      }

      var additionalPointMarkers = new List<PointMarker>();
      // Track point, centre and axis types become centre markers, and left or right rail types
      // become inner-edge markers. Every other type is skipped by the continue, and each position
      // is the track axis at the point's odometer.
      foreach (var measuredPoint in processor.MeasuredPoints)
      {
        TrackAnnotationType annotationType;
        switch (measuredPoint.Type)
        {
          case MeasurementPointType.TrackPoint:
          case MeasurementPointType.TrackCenter:
          case MeasurementPointType.TrackAxis:
            annotationType = TrackAnnotationType.TrackCenter;
            break;
          case MeasurementPointType.LeftRail:
            annotationType = TrackAnnotationType.LeftRailInnerEdge;
            break;
          case MeasurementPointType.RightRail:
            annotationType = TrackAnnotationType.RightRailInnerEdge;
            break;
          default:
            continue;
        }

        var offsetTrackLocation = processor.IMUTrack.EvaluateAtOdometer(measuredPoint.Odometer);
        additionalPointMarkers.Add(new PointMarker(offsetTrackLocation.GetTrackAxis3D(), measuredPoint.PointNo, measuredPoint.Code, annotationType));
      }

      // The list was built as start, end, ref1, ref2. After this call it reads ref2, ref1, end,
      // start.
      scanPoints.Reverse();
      return BSplineTrackWithSyncPoints.Create(processor.IMUTrack, scanPoints, definitionPoints, SynchronizationMode.Hard,
        additionalReferencePointTruth, additionalPointMarkers.ToArray());
    }

    /// <summary>
    /// Throws InvalidDataException when no start and end pair agrees in odometer or when the point
    /// numbers differ. Otherwise it builds a track from the start and end only, with rail and
    /// centre markers.
    /// </summary>
    public static BSplineTrackWithSyncPoints ConstructPrimitiveTrackWithSyncPoints(IMUTrack primalTrack, TrolleyData trolleyData)
    {
      var tryGetStartStopPoints = TryGetStartStopPoints(trolleyData, primalTrack.MeasuredPoints, out var imuStart, out var imuEnd, out var scanStart,
        out var scanEnd);

      // Computed before the success check so the failure message can report both lengths. A
      // missing point yields NaN. For example, scan end 250.0 and start 100.0 give 150.000.
      var scanL = (scanEnd?.Odometer ?? double.NaN) - (scanStart?.Odometer ?? double.NaN);
      var imuL = (imuEnd?.Odometer ?? double.NaN) - (imuStart?.Odometer ?? double.NaN);

      if (!tryGetStartStopPoints)
      {
        var message = FormattableString.Invariant($"Odometer Missmatch: scan {scanL:F3} != {imuL:F3} imu");
        Logger.Warn(message);
        throw new InvalidDataException(message);
      }

      if (!string.Equals(scanStart.PointNumber, imuStart.PointNo, StringComparison.InvariantCulture))
      {
        string message = $"PointNo. Missmatch (Start): scan '{scanStart.PointNumber}' != '{imuStart.PointNo}'";
        Logger.Warn(message);
        throw new InvalidDataException(message);
      }

      if (!string.Equals(scanEnd.PointNumber, imuEnd.PointNo, StringComparison.InvariantCulture))
      {
        string message = $"PointNo. Missmatch (End): scan '{scanEnd.PointNumber}' != '{imuEnd.PointNo}'";
        Logger.Warn(message);
        throw new InvalidDataException(message);
      }

      // Writes a fixed-width table with invariant number formatting, so logs read the same under
      // any UI culture.
      Logger.Info("       PtNo       scanOdo[m]  imuOdo[m]");
      Logger.Info(string.Format(NumberFormatInfo.InvariantInfo, "Start: {0,-10} {1,10:F3} {2,10:F3}", imuStart.PointNo, scanStart.Odometer, imuStart.Odometer));
      Logger.Info(string.Format(NumberFormatInfo.InvariantInfo, " End : {0,-10} {1,10:F3} {2,10:F3}", imuEnd.PointNo, scanEnd.Odometer, imuEnd.Odometer));
      Logger.Info(string.Format(NumberFormatInfo.InvariantInfo, "Length            {0,10:F3} {1,10:F3}", scanL, imuL));

      var relevantScanPoints = new List<ITrolleySynchronizationItem>(2) {scanStart, scanEnd};

      var definitionPoints = new Dictionary<string, T3D> {{imuStart.PointNo, primalTrack.EvaluateAtMeasuredPoint(imuStart).TrackCenter}, {imuEnd.PointNo, primalTrack.EvaluateAtMeasuredPoint(imuEnd).TrackCenter}};

      // Keeps only centre and rail points, and takes every marker's position from
      // LeftRailInnerEdge. When MeasuredPoints is null, Create receives null markers.
      var additionalPointMarkers = primalTrack.MeasuredPoints?.Where(w => w.Type is MeasurementPointType.TrackCenter or MeasurementPointType.LeftRail or MeasurementPointType.RightRail)
        .Select(s => {
          var edge = s.LeftRailInnerEdge;
          var pointNo = s.PointNo;
          var code = s.Code;
          var type = s.Type switch {
            MeasurementPointType.LeftRail => TrackAnnotationType.LeftRailInnerEdge, MeasurementPointType.RightRail => TrackAnnotationType.RightRailInnerEdge,
            _ => TrackAnnotationType.TrackCenter
          };

          return new PointMarker(edge, pointNo, code, type);
        })
        .ToArray();

      // No reference truth is passed because only the start and end anchor this track.
      return BSplineTrackWithSyncPoints.Create(primalTrack, relevantScanPoints, definitionPoints, SynchronizationMode.Hard, null, additionalPointMarkers);
    }

    /// <summary>
    /// Inverts the trolley-to-IMU mapping by fixed-point iteration. Each guess goes through the
    /// correction to a parametric location and back to an IMU odometer, and the residual is
    /// subtracted until it is within EPS. Example: imuOdo 40 and offset 97.5 give a first guess of
    /// 137.5; a round trip of 40.02 gives delta 0.02 and a next guess of 137.48. The loop has no
    /// exit other than convergence.
    /// </summary>
    private static double IMU2TrolleyOdometer(double imuOdo, OdometerCorrection correction, double odometerOffset, IMUTrack primalTrack)
    {
      const double EPS = 0.00001;

      var delta = double.MaxValue;
      var odometer = imuOdo + odometerOffset;

      while (Math.Abs(delta) > EPS)
      {
        double targetParametric = correction.Trolley2Parametric(odometer);
        double targetOdometer = primalTrack.ConvertParametricLocationToOdometer(targetParametric);
        delta = targetOdometer - imuOdo;
        odometer -= delta;
      }

      return odometer;
    }

    /// <summary>
    /// Uses the trolley data with the smallest key. The result is PointNameError when nothing
    /// matches, the earliest points differ or a later point has no scan counterpart. It is
    /// OdometerError when the first interval misses tolerance and ValidPartially when a later one
    /// does. A single matched point also yields Valid, because the loop never runs.
    /// </summary>
    public static ImsScanSyncPointStatus CheckStartStopPoints(this ImportedRawData rawData)
    {
      ArgumentNullException.ThrowIfNull(rawData);

      var trolleyData = rawData.TrolleyData[rawData.TrolleyData.Keys.Min()];

      var imuStartEnd = GetRelevantImuStartStopPoints(rawData.IMUData.MLine.Points);
      var relevantScanPoints = FilterTrolleyData(trolleyData, imuStartEnd.Select(p => p.PointNo));
      // Drops IMU points that have no scan point with the same number.
      imuStartEnd.RemoveAll(p => relevantScanPoints.All(a => a.PointNumber != p.PointNo));

      if ((imuStartEnd.Count == 0) || (relevantScanPoints.Count == 0))
      {
        return ImsScanSyncPointStatus.PointNameError;
      }

      var imuStart = imuStartEnd[0];
      var scanStart = relevantScanPoints[0];
      // Both lists are sorted by timestamp, so the earliest points must carry the same number.
      if (imuStart.PointNo != scanStart.PointNumber)
      {
        return ImsScanSyncPointStatus.PointNameError;
      }

      // Distances are measured from the start on both sides and must differ by less than 0.015 m.
      // For example, 120.004 against 120.012 passes, while a 0.02 m gap fails.
      var imudoStart = GetImuOdometer(rawData.IMUData, imuStart);
      var tldoStart = relevantScanPoints.First().Odometer;

      for (int i = 1; i < imuStartEnd.Count; i++)
      {
        var imuPoint = imuStartEnd[i];
        var ptNo = imuPoint.PointNo;
        var scanPoint = relevantScanPoints.FirstOrDefault(f => f.PointNumber == ptNo);
        if (scanPoint == null)
        {
          Logger.Error($"Failed to get scan sync point '{ptNo}'");
          return ImsScanSyncPointStatus.PointNameError;
        }

        var imudo = GetImuOdometer(rawData.IMUData, imuPoint) - imudoStart;
        var scando = scanPoint.Odometer - tldoStart;
        if (Math.Abs(imudo - scando) < ImuService.MaxImuTrolleyOdometerDifference)
        {
          Logger.DebugFormat("'{0}' ok at relative distance [{1:F3} | {2:F3}]", ptNo, imudo, scando);
        }
        else
        {
          Logger.Error($"Odometer discrepancy at '{ptNo}': imu {imudo:F3}m vs {scando:F3}m scan beyond tolerance");
          // A failure at i equal to 1 means no interval past the start agreed. A later failure
          // means at least one did.
          if (i == 1)
          {
            return ImsScanSyncPointStatus.OdometerError;
          }

          return ImsScanSyncPointStatus.ValidPartially;
        }
      }

      return ImsScanSyncPointStatus.Valid;
    }

    public enum ImsScanSyncPointStatus
    {
      Valid = 0,
      ValidPartially = 1,
      OdometerError = 2,
      PointNameError = 3
    }

    /// <summary>
    /// Pairs points as CheckStartStopPoints does, but uses processed odometers. It moves the stop
    /// pair forward to each pair in time order that is within tolerance. It returns true at the
    /// first mismatch when at least one pair was accepted, leaving the stop at the last accepted
    /// pair. A missing scan counterpart or a lone start returns false; the stop then equals the
    /// start, so the outputs are non-null whenever a start was found.
    /// </summary>
    private static bool TryGetStartStopPoints(TrolleyData trolleyData, IEnumerable<MeasuredImuPoint> processedImuPoints, out MeasuredImuPoint imuStart, out MeasuredImuPoint imuStop,
      out TrolleySynchronizationPoint scanStart, out TrolleySynchronizationPoint scanStop)
    {
      var imuStartEnd = GetRelevantImuStartStopPoints(processedImuPoints);
      var relevantScanPoints = FilterTrolleyData(trolleyData, imuStartEnd.Select(p => p.PointNo));
      imuStartEnd.RemoveAll(p => relevantScanPoints.All(a => a.PointNumber != p.PointNo));

      imuStart = imuStartEnd.FirstOrDefault();
      scanStart = relevantScanPoints.FirstOrDefault();
      imuStop = imuStart;
      scanStop = scanStart;

      if ((imuStart == null) || (scanStart == null) || (imuStart.PointNo != scanStart.PointNumber))
      {
        return false;
      }

      bool isSuccess = false;
      var imudoStart = imuStart.Odometer;
      var tldoStart = scanStart.Odometer;

      for (int i = 1; i < imuStartEnd.Count; i++)
      {
        var imuPoint = imuStartEnd[i];
        var ptNo = imuPoint.PointNo;
        var scanPoint = relevantScanPoints.FirstOrDefault(f => f.PointNumber == ptNo);
        if (scanPoint == null)
        {
          return false;
        }

        double imudo = imuPoint.Odometer - imudoStart;
        double scando = scanPoint.Odometer - tldoStart;
        if (Math.Abs(imudo - scando) < ImuService.MaxImuTrolleyOdometerDifference)
        {
          Logger.DebugFormat("'{0}' ok at relative distance [{1:F3} | {2:F3}]", ptNo, imudo, scando);
        }
        else
        {
          Logger.Error($"Odometer discrepancy at '{ptNo}': imu {imudo:F3}m vs {scando:F3}m scan beyond tolerance");
          return isSuccess;
        }

        imuStop = imuPoint;
        scanStop = scanPoint;
        isSuccess = true;
      }

      return isSuccess;
    }

    /// <summary>
    /// Replays MLine points before the target's timestamp, so the list must be in time order.
    /// OdometerReference records the current odometer. OdometerAddition with a numeric code resets
    /// the offset so the odometer jumps to that reference plus the code. Example: reference 50.0,
    /// then code "10" at raw 55.0 gives 60.0 and an offset of 5.0, so a later raw 70.0 reads 75.0.
    /// An addition before any reference makes the result NaN.
    /// </summary>
    private static double GetImuOdometer(IMUMeasurementMetaData imuData, IMUPointInfo point)
    {
      var m_odoOffset = 0.0;
      var trolleyOdometer = double.NaN;
      var odometerSensor = imuData.OdometerSensor;
      foreach (var p in imuData.MLine.Points)
      {
        if (p.TimestampMs >= point.TimestampMs)
        {
          break;
        }

        var odoRaw = odometerSensor.FromRaw(-p.OdometerRaw);
        var odo = odoRaw + m_odoOffset;
        switch (p.Type)
        {
          case MeasurementPointType.OdometerReference:
            trolleyOdometer = odo;
            break;
          case MeasurementPointType.OdometerAddition:
            if (double.TryParse(p.Code, NumberStyles.Float, CultureInfo.InvariantCulture, out double addOdo))
            {
              odo = trolleyOdometer + addOdo;
              m_odoOffset = odo - odoRaw;
            }

            break;
        }
      }

      return odometerSensor.FromRaw(-point.OdometerRaw) + m_odoOffset;
    }

    /// <summary>
    /// When any Sync point exists, plain Start and End points are dropped. The last occurrence of
    /// each number is kept, and the result is sorted by time. For example, Start A, SyncStart A and
    /// SyncEnd B yield SyncStart A and SyncEnd B.
    /// </summary>
    private static List<IMUPointInfo> GetRelevantImuStartStopPoints(IEnumerable<IMUPointInfo> points)
    {
      var imuStartEnd = points.Where(w => w.Type is MeasurementPointType.Start or MeasurementPointType.End or MeasurementPointType.SyncStart or MeasurementPointType.SyncEnd).ToList();
      if (imuStartEnd.Any(a => a.Type is MeasurementPointType.SyncStart or MeasurementPointType.SyncEnd))
      {
        imuStartEnd.RemoveAll(a => a.Type is MeasurementPointType.Start or MeasurementPointType.End);
      }

      return imuStartEnd.FilterDistinctPointNumbersKeepLast(p => p.PointNo).OrderBy(o => o.TimestampMs).ToList();
    }

    /// <summary>
    /// Applies the same selection rule to processed points.
    /// </summary>
    private static List<MeasuredImuPoint> GetRelevantImuStartStopPoints(IEnumerable<MeasuredImuPoint> points)
    {
      var imuStartEnd = points.Where(w => w.Type is MeasurementPointType.Start or MeasurementPointType.End or MeasurementPointType.SyncStart or MeasurementPointType.SyncEnd).ToList();
      if (imuStartEnd.Any(a => a.Type is MeasurementPointType.SyncStart or MeasurementPointType.SyncEnd))
      {
        imuStartEnd.RemoveAll(a => a.Type is MeasurementPointType.Start or MeasurementPointType.End);
      }

      return imuStartEnd.FilterDistinctPointNumbersKeepLast(p => p.PointNo).OrderBy(o => o.TimestampMs).ToList();
    }

    /// <summary>
    /// Later items overwrite earlier ones with the same number. A null number makes TryAdd throw.
    /// Callers sort the result because Dictionary enumeration order is not a documented guarantee.
    /// </summary>
    private static IEnumerable<T> FilterDistinctPointNumbersKeepLast<T>(this IEnumerable<T> items, Func<T, string> getPtNo)
    {
      var distinctById = new Dictionary<string, T>();
      foreach (var item in items)
      {
        var pointNo = getPtNo(item);
        if (!distinctById.TryAdd(pointNo, item))
        {
          distinctById[pointNo] = item;
        }
      }

      return distinctById.Values;
    }

    /// <summary>
    /// Changes the passed data through RemoveUnsynchronousSynchronizationPoints before reading it.
    /// For each number among the non-duplicate points, the latest timestamp wins, and on equal
    /// timestamps the first one seen is kept. The result is sorted by time.
    /// </summary>
    private static List<TrolleySynchronizationPoint> FilterTrolleyData(TrolleyData data, IEnumerable<string> relevantPointNumbers)
    {
      data.RemoveUnsynchronousSynchronizationPoints(relevantPointNumbers.ToArray());
      var uniqueSynchronizationItems = new Dictionary<string, TrolleySynchronizationPoint>();
      foreach (var syncPoint in data.SynchronizationItems.OfType<TrolleySynchronizationPoint>().Where(w => !w.IsDuplicate))
      {
        var pointNumber = syncPoint.PointNumber;
        if (!uniqueSynchronizationItems.TryGetValue(pointNumber, out var identifiedItem) || identifiedItem.TimeStamp < syncPoint.TimeStamp)
        {
          uniqueSynchronizationItems[pointNumber] = syncPoint;
        }
      }

      return uniqueSynchronizationItems.Values.OrderBy(o => o.TimeStamp).ToList();
    }
  }
}
