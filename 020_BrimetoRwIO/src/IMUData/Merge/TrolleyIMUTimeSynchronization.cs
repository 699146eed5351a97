/*
 * Estimates a mapping from trolley timestamps to IMU timestamps by pairing odometer readings from
 * both devices. The start and end sync points seed the offset list and set an odometer bias
 * between the two counters. The trolley samples are then walked in order while one forward-only
 * IMU enumerator advances, and each trolley count that falls between two consecutive IMU counts
 * yields an interpolated IMU time. Offsets far from the running mean are rejected, and a straight
 * line fitted through offset versus trolley time becomes the conversion function, with its
 * normalized chi-square exposed as a fit measure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.IMU.Models;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.Core.Regression;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.IO.IMUData.Merge
{
  public class TrolleyIMUTimeSynchronization
  {
    private static List<Point2D> GetOffsets(TrolleyGaugeOdometer[] trolleyRawData,
                                            IEnumerable<IImuDataMessage> imuRawData, IList<TrolleyIMUSyncPoint> syncPoints)
    {
      List<Point2D> timeOffsets = new List<Point2D>();
      TrolleyIMUSyncPoint start = syncPoints.FirstOrDefault(s => s.Type == MeasurementPointType.SensorStart ||
                                                                 s.Type == MeasurementPointType.LocalRunrailBothDirections);
      TrolleyIMUSyncPoint end = syncPoints.LastOrDefault(s => s.Type == MeasurementPointType.SensorStop ||
                                                              s.Type == MeasurementPointType.RemoteRunrailBothDirections);

      if (start.Type == MeasurementPointType.None)
      {
        start = syncPoints[0];
      }

      if (end.Type == MeasurementPointType.None)
      {
        end = syncPoints[syncPoints.Count - 1];
      }

      // Each offset has X as the trolley time and Y as the trolley time minus the IMU time, so the
      // start and end points always take part in the fit.
      timeOffsets.Add(new Point2D(start.TrolleyTimestampMs, start.TrolleyTimestampMs - start.ImuTimestampMs));
      timeOffsets.Add(new Point2D(end.TrolleyTimestampMs, end.TrolleyTimestampMs - end.ImuTimestampMs));

      using (IEnumerator<IImuDataMessage> imuMessages = imuRawData.GetEnumerator())
      {
        ReadOffsets(imuMessages, trolleyRawData, syncPoints, start, end, timeOffsets);
      }

      return timeOffsets;
    }

    private static void ReadOffsets(IEnumerator<IImuDataMessage> imuMessages, TrolleyGaugeOdometer[] trolleyRawData,
                                    IList<TrolleyIMUSyncPoint> syncPoints, TrolleyIMUSyncPoint start,
                                    TrolleyIMUSyncPoint end, ICollection<Point2D> timeOffsets)
    {
      imuMessages.MoveNext();
      IImuDataMessage imuMessage = imuMessages.Current;

      // Mean of the IMU-minus-trolley odometer differences at start and end, truncated by integer
      // division; e.g. differences 10 and 15 give 12.
      int offsetBias = (start.ImuOdometerRaw - start.TrolleyOdometerRaw + end.ImuOdometerRaw - end.TrolleyOdometerRaw) / 2;

      int syncIndex = 0;
      bool isBackwards = false;

      // +1 when the trolley count rises over the recording and -1 when it falls; multiplying by it
      // lets the comparisons below work in both directions.
      int direction = Math.Sign(trolleyRawData.Last().OdometerRaw - trolleyRawData.First().OdometerRaw);

      foreach (TrolleyGaugeOdometer odometer in trolleyRawData)
      {
        // Skips trolley samples whose bias-corrected count is not yet ahead of the current IMU
        // count.
        if (direction * (odometer.OdometerRaw + offsetBias - imuMessage.OdometerRaw) <= 0)
        {
          continue;
        }

        // Requires at least two sync points. The index moves by at most one per sample that gets
        // this far, and the scan ends once it reaches the last sync point.
        if (syncPoints[syncIndex + 1].TrolleyTimestampMs < odometer.TimeStampMs)
        {
          syncIndex++;
          if (syncIndex >= syncPoints.Count - 1)
          {
            break;
          }

          if (syncPoints[syncIndex].Type == MeasurementPointType.StartBackwards)
          {
            isBackwards = true;
          }
          else if (syncPoints[syncIndex].Type == MeasurementPointType.StopBackwards)
          {
            isBackwards = false;
          }
        }

        // Samples between a StartBackwards and a StopBackwards point contribute no offsets.
        if (isBackwards)
        {
          continue;
        }

        // The IMU enumerator is shared across all trolley samples and only moves forward, so
        // earlier IMU messages are never revisited.
        while (imuMessages.MoveNext())
        {
          IImuDataMessage imuMessageNext = imuMessages.Current;

          if (Math.Sign(imuMessageNext.OdometerRaw - imuMessage.OdometerRaw) == direction &&
              direction * (imuMessageNext.OdometerRaw - (odometer.OdometerRaw + offsetBias)) > 0)
          {
            // If the current IMU message is already past the target, the pair does not bracket it
            // and this trolley sample is dropped.
            if (direction * (imuMessage.OdometerRaw - odometer.OdometerRaw - offsetBias) > 0)
            {
              break;
            }

            // Interpolates the IMU time at the corrected trolley count; e.g. target 105 between
            // IMU counts 100 and 110 at 1000 and 1020 ms gives 1010 ms.
            double tInterpolated = LinearInterpolation.Interpolate(odometer.OdometerRaw + offsetBias,
                                                                   imuMessage.OdometerRaw,
                                                                   imuMessageNext.OdometerRaw,
                                                                   imuMessage.TimestampMs,
                                                                   imuMessageNext.TimestampMs);

            // A rejected offset does not end the search; the loop goes on to later IMU pairs for
            // the same trolley sample.
            if (EvaluateOffsetValidity(timeOffsets.Select(o => o.Y).ToList(), odometer.TimeStampMs - tInterpolated))
            {
              timeOffsets.Add(new Point2D(odometer.TimeStampMs, odometer.TimeStampMs - tInterpolated));
              break;
            }
          }

          imuMessage = imuMessageNext;
        }
      }
    }

    private static bool EvaluateOffsetValidity(ICollection<double> offsets, double offsetNew)
    {
      if (offsets == null || offsets.Count < 2)
      {
        return true;
      }

      OnlineStatistics stats = GetStatistics(offsets);
      // Accepts a value within five sample standard deviations of the mean; with mean 200 ms and
      // deviation 2 ms, values from 190 to 210 pass.
      return Math.Abs(offsetNew - stats.Mean[0]) <= 5 * stats.SampleStandardDeviation[0];
    }

    private static OnlineStatistics GetStatistics(IEnumerable<double> offsets)
    {
      OnlineStatistics stats = new OnlineStatistics();

      foreach (double offset in offsets)
      {
        stats.AddData(new[] { offset });
      }

      return stats;
    }

    public TrolleyIMUTimeSynchronization(IEnumerable<TrolleyGaugeOdometer> trolleyData, IMUBinaryReader2 reader,
                                         IList<TrolleyIMUSyncPoint> syncPoints)
      : this(trolleyData, ConvertFromRawData(reader), syncPoints)
    {

    }

    public TrolleyIMUTimeSynchronization(IEnumerable<TrolleyGaugeOdometer> trolleyData,
                                         IEnumerable<IImuDataMessage> messages, IList<TrolleyIMUSyncPoint> syncPoints)
    {
      List<Point2D> timeOffsets = GetOffsets(trolleyData.ToArray(), messages, syncPoints);

      // Rechecks the first four offsets, including the two seeds, against statistics that include
      // the checked value itself. RemoveAt shifts later items down, so the item after a removed
      // one is not checked.
      for (int i = 0; i < Math.Min(timeOffsets.Count, 4); i++)
      {
        if (!EvaluateOffsetValidity(timeOffsets.Select(o => o.Y).ToList(), timeOffsets[i].Y))
        {
          timeOffsets.RemoveAt(i);
        }
      }

      LinearRegression regression = new LinearRegression(timeOffsets.Select(o => o.X).ToArray(),
                                                         timeOffsets.Select(o => o.Y).ToArray());

      // The fit gives offset = Intercept + Slope * t, so the IMU time is the trolley time minus
      // that offset; e.g. intercept 500, slope 0.001 and t = 100000 give 100000 - 600 = 99400.
      TrolleyToIMUTime = p => (int)Math.Round(p - regression.Intercept - regression.Slope * p);
      // The chi-square is divided by the offset count minus one.
      Chi2 = regression.Chi2 / (timeOffsets.Count - 1);
    }

    /// <summary>
    /// Because this is an iterator, the null check runs only when enumeration starts inside
    /// GetOffsets, not when the constructor is called.
    /// </summary>
    private static IEnumerable<IImuDataMessage> ConvertFromRawData(IMUBinaryReader2 reader)
    {
      if (reader == null)
      {
        throw new ArgumentNullException();
      }

      foreach (ImuRawDataMessage messageRaw in reader.ReadRaw())
      {
        yield return messageRaw;
      }
    }

    public Func<int, int> TrolleyToIMUTime { get; private set; }

    public double Chi2 { get; private set; }
  }
}
