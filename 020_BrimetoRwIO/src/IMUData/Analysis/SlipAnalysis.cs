/*
 * Scans an IMU recording message by message for wheel slip, feeding each message to a motion
 * detector and a slip detector built from the reader's settings. When the motion detector
 * publishes leveling, the slip detector is recreated with it. Within pause regions, slip detection
 * is switched off. A SlipInfo is yielded only when the status or the estimated slip rises, while
 * OnMessage sees every message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Devices.Trolleys.Sensors;
using Brimeto.Rw.Core.IMU.MotionDetection;
using Brimeto.Rw.Core.IMU.Models;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.Core.IMU.SlipDetection;
using Brimeto.Rw.Core.Intervals;
using SlipStatus = Brimeto.Rw.Core.IMU.SlipDetection.SlipDetectionStatus;

namespace Brimeto.Rw.IO.IMUData.Analysis
{
  public class SlipAnalysis
  {
    private MotionDetector _motionDetector;

    private SlipDetector _slipDetector;

    public Action<ImuRawDataMessage, SlipInfo> OnMessage { get; set; }

    private void OnLevelingAvailable(object sender, LevelingAvailableEventArgs args)
    {
      _slipDetector = _slipDetector.Recreate(args.Leveling);
    }

    private void UnhookEventHandler()
    {
      if (_motionDetector != null)
      {
        _motionDetector.LevelingAvailable -= OnLevelingAvailable;
      }
    }

    /// <summary>
    /// Runs lazily as an iterator. The null check, the unhooking of the previous detector and the
    /// detector setup all happen only when enumeration starts, and enumerating again rebuilds both
    /// detectors.
    /// </summary>
    public IEnumerable<SlipInfo> Analyze(IMUBinaryReader2 reader, LongInterval[] pauseRegions)
    {
      if (reader == null)
      {
        throw new ArgumentNullException();
      }

      UnhookEventHandler();

      LevelingData leveling = reader.LevelingData;
      OdometerSensor odometer = reader.OdometerSensor;

      _motionDetector = new MotionDetector(reader.ImuFrequency, reader.FrequencyFilterSettings);
      _motionDetector.LevelingAvailable += OnLevelingAvailable;

      _slipDetector = new SlipDetector(odometer, leveling);

      foreach (ImuRawDataMessage messageRaw in reader.ReadRaw())
      {
        ImuRawDataMessage imuMessageRaw = messageRaw;

        // Captured before the motion update, because that update can recreate the slip detector; a
        // null info counts as Unknown.
        SlipInfo lastSlip = _slipDetector.SlipInfo ?? SlipInfo.Unknown;

        _motionDetector.Update(imuMessageRaw, false);

        int timestampMs = imuMessageRaw.TimestampMs;
        LongInterval pauseRegion = pauseRegions.FirstOrDefault(f => f.Contains(timestampMs));
        // Only a region containing the timestamp that is not a single point can switch detection off.
        // Detection stays off until the timestamp reaches High; otherwise detection is enabled.
        if (!pauseRegion.IsSinglePoint)
        {
          if (timestampMs < pauseRegion.High)
          {
            _slipDetector.IsEnabled = false;
          }
          else
          {
            _slipDetector.IsEnabled = true;
          }
        }
        else
        {
          _slipDetector.IsEnabled = true;
        }

        _slipDetector.Update(imuMessageRaw);

        SlipInfo newSlip = _slipDetector.SlipInfo;

        // Reports only escalations past the initialization stage: a higher status or a larger
        // estimated slip than before this message.
        if (newSlip.Status > SlipStatus.AllDataAvailableInit &&
            (newSlip.Status > lastSlip.Status ||
             newSlip.EstimatedSlip > lastSlip.EstimatedSlip))
        {
          yield return newSlip;
        }

        Action<ImuRawDataMessage, SlipInfo> action = OnMessage;
        action?.Invoke(imuMessageRaw, newSlip);
      }
    }
  }
}
