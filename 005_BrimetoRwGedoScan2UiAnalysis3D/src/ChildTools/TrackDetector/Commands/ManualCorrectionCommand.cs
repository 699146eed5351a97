/*
 * Applies one fixed nudge on a key press, a shift, an inclination step or a gauge step, to the
 * current track data and publishes the changed data as a new detection result. Instances are
 * created only through Get, which caches one command per mode in a static dictionary. GetGesture
 * picks the key for each mode and Modify makes the change, and both switch over the same eight
 * modes.
 */
using System;
using System.Collections.Concurrent;
using System.Windows.Input;

using Brimeto.Rw.GedoScan2.Core.RailDetection;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Initialization;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Commands
{
    public class ManualCorrectionCommand : CommandBase
    {
        /// <summary>
        /// The cache is shared across the whole process and is keyed only by mode.
        /// </summary>
        private static readonly ConcurrentDictionary<ManualCorrectionMode, CommandBase> CommandsDictionary =
            new ConcurrentDictionary<ManualCorrectionMode, CommandBase>();

        private ManualCorrectionCommand(TrackDetectorTool trackDetectorTool, ManualCorrectionMode mode)
        {
            TrackDetectorTool = trackDetectorTool;
            CorrectionMode = mode;
            // Plain arrow keys shift the track. Shift+Left and Shift+Right change inclination, and
            // Ctrl+Right and Ctrl+Left raise and lower the gauge.
            KeyGesture = GetGesture(mode);
            ListenOn(trackDetectorTool, vm => vm.DetectionResult);
        }

        private TrackDetectorTool TrackDetectorTool { get; }

        private ManualCorrectionMode CorrectionMode { get; }

        public override bool CanExecute(object parameter)
        {
            return TrackDetectorTool.DetectionResult?.LocalTrackData != null;
        }

        protected override void DoExecute(object parameter)
        {
            DetectionResult result = TrackDetectorTool.DetectionResult;
            LocalTrackData localTrackData = result?.LocalTrackData;
            if (localTrackData == null)
                return;

            localTrackData = Modify(localTrackData, CorrectionMode);
            // The modified data is wrapped with a confidence of 0, so a hand-corrected point never
            // keeps the confidence of the result it came from.
            result = new DetectionResult(localTrackData, 0d);
            // The false flag matches FindRails, while accepting a point passes true.
            TrackDetectorTool.UpdateDetectionResult(result, false);
        }

        private static KeyGesture GetGesture(ManualCorrectionMode mode)
        {
            // Any mode outside the eight listed throws ArgumentOutOfRangeException with the mode
            // in its message.
            return mode switch
            {
                ManualCorrectionMode.TranslateLeft => new KeyGesture(Key.Left),
                ManualCorrectionMode.TranslateRight => new KeyGesture(Key.Right),
                ManualCorrectionMode.TranslateUp => new KeyGesture(Key.Up),
                ManualCorrectionMode.TranslateDown => new KeyGesture(Key.Down),
                ManualCorrectionMode.InclinationUp => new KeyGesture(Key.Left, ModifierKeys.Shift),
                ManualCorrectionMode.InclinationDown => new KeyGesture(Key.Right, ModifierKeys.Shift),
                ManualCorrectionMode.GaugeUp => new KeyGesture(Key.Right, ModifierKeys.Control),
                ManualCorrectionMode.GaugeDown => new KeyGesture(Key.Left, ModifierKeys.Control),
                _ => throw new ArgumentOutOfRangeException("Unknown correction mode: " + mode),
            };
        }

        private static LocalTrackData Modify(LocalTrackData localTrackData, ManualCorrectionMode mode)
        {
            return mode switch
            {
                ManualCorrectionMode.TranslateLeft => localTrackData?.ShiftLeft(),
                ManualCorrectionMode.TranslateRight => localTrackData?.ShiftRight(),
                ManualCorrectionMode.TranslateUp => localTrackData?.ShiftUp(),
                ManualCorrectionMode.TranslateDown => localTrackData?.ShiftDown(),
                ManualCorrectionMode.InclinationUp => localTrackData?.IncrementInclination(),
                ManualCorrectionMode.InclinationDown => localTrackData?.DecrementInclination(),
                ManualCorrectionMode.GaugeUp => localTrackData?.IncrementGauge(),
                ManualCorrectionMode.GaugeDown => localTrackData?.DecrementGauge(),
                _ => throw new ArgumentOutOfRangeException("Unknown correction mode: " + mode),
            };
        }

        public static CommandBase Get(TrackDetectorTool trackDetectorTool, ManualCorrectionMode mode)
        {
            // AddOrUpdate builds a command the first time a mode is requested. Later calls
            // return the cached instance while it belongs to the same tool, else replace it.
            return CommandsDictionary.AddOrUpdate(mode,
                                                  m => new ManualCorrectionCommand(trackDetectorTool, m),
                                                  (m, existing) => existing is ManualCorrectionCommand cached
                                                                   && ReferenceEquals(cached.TrackDetectorTool, trackDetectorTool)
                                                      ? existing
                                                      : new ManualCorrectionCommand(trackDetectorTool, m));
        }
    }
}
