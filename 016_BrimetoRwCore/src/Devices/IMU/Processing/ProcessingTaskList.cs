/*
 * Holds the on/off switches for the IMU processing steps, a progress value and a cancel flag.
 * Every setter that changes its value raises PropertyChanged with this as sender and null
 * arguments. Each change of Progress asks CancelationCallback whether to stop. When the callback
 * says yes, all step flags are switched on and WasCanceled is set, and each change raises its own
 * event.
 */
using System;
using System.Text;

namespace Brimeto.Rw.Core.Devices.IMU.Processing
{
    public class ProcessingTaskList
    {
        #region Event handler

        /// <summary>
        /// Starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event EventHandler PropertyChanged = (object a, EventArgs b) => { };

        #endregion Event handler

        #region Fields

        private bool _callibrateYaw;
        private bool _callibrateRollPitch;
        private bool _scaleOdometer;
        private bool _rotateTrajectory;
        private bool _transformOdometer;
        private bool _removeReverseDriveRegions;
        private bool _accelerometerPreprocessing;
        private bool _wasCanceled;
        private int _progress;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Reports only on a real change; setting 50 twice runs the callback once.
        /// </summary>
        public int Progress
        {
            get => _progress;
            set
            {
                if (_progress != value)
                {
                    _progress = value;
                    ReportProgress();
                }
            }
        }

        /// <summary>
        /// Receives the new progress; returning true triggers the cancel path in ReportProgress.
        /// </summary>
        public Func<int, bool> CancelationCallback { get; set; }

        public bool WasCanceled
        {
            get => _wasCanceled;
            set
            {
                if (value != _wasCanceled)
                {
                    _wasCanceled = value;
                    PropertyChanged(this, null);
                }
            }
        }

        public bool RemoveReverseDirveRegions
        {
            get => _removeReverseDriveRegions;
            set
            {
                if (value != _removeReverseDriveRegions)
                {
                    _removeReverseDriveRegions = value;
                    PropertyChanged(this, null);
                }
            }
        }

        public bool TransformOdometer
        {
            get => _transformOdometer;
            set
            {
                if (value != _transformOdometer)
                {
                    _transformOdometer = value;
                    PropertyChanged(this, null);
                }
            }
        }

        public bool RotateTrajectory
        {
            get => _rotateTrajectory;
            set
            {
                if (value != _rotateTrajectory)
                {
                    _rotateTrajectory = value;
                    PropertyChanged(this, null);
                }
            }
        }

        public bool AccelerometerPreprocessing
        {
            get => _accelerometerPreprocessing;
            set
            {
                if (value != _accelerometerPreprocessing)
                {
                    _accelerometerPreprocessing = value;
                    PropertyChanged(this, null);
                }
            }
        }

        public bool ScaleOdometer
        {
            get => _scaleOdometer;
            set
            {
                if (value != _scaleOdometer)
                {
                    _scaleOdometer = value;
                    PropertyChanged(this, null);
                }
            }
        }

        public bool CallibrateRollPitch
        {
            get => _callibrateRollPitch;
            set
            {
                if (value != _callibrateRollPitch)
                {
                    _callibrateRollPitch = value;
                    PropertyChanged(this, null);
                }
            }
        }

        public bool CallibrateYaw
        {
            get => _callibrateYaw;
            set
            {
                if (value != _callibrateYaw)
                {
                    _callibrateYaw = value;
                    PropertyChanged(this, null);
                }
            }
        }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// All steps start off except CallibrateYaw.
        /// </summary>
        public ProcessingTaskList()
        {
            _removeReverseDriveRegions = false;
            _transformOdometer = false;
            _rotateTrajectory = false;
            _accelerometerPreprocessing = false;
            _scaleOdometer = false;
            _callibrateRollPitch = false;
            _callibrateYaw = true;
        }

        #endregion Constructor

        /// <summary>Checks whether the current setup needs any fixpoints.</summary>
        public bool FixpointsNeeded()
        {
            // True unless both RotateTrajectory and ScaleOdometer are on. The preview task lists
            // set both and give false; after UpdateTrajectory clears them it gives true.
            return !RotateTrajectory || !ScaleOdometer;
        }

        private void ReportProgress()
        {
            // Only runs when the callback is set and returns true for the current progress.
            if (CancelationCallback != null && CancelationCallback(Progress))
            {
                // None of these setters touches Progress, so this does not call back into
                // ReportProgress. WasCanceled is set last, so its listeners already see every step
                // flag on.
                AccelerometerPreprocessing = true;
                CallibrateRollPitch = true;
                CallibrateYaw = true;
                RemoveReverseDirveRegions = true;
                RotateTrajectory = true;
                ScaleOdometer = true;
                TransformOdometer = true;
                WasCanceled = true;
            }
        }

        /// <summary>
        /// Displays states of tasks in the current setup
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            // Writes "[x]" or "[ ]" before each name and a space after it. The defaults give "[
            // ]DelRevDrv [ ]TransOdo [ ]Rot [ ]ScaleOdo [ ]calibRP [x]calibY ".
            // AccelerometerPreprocessing and WasCanceled are not shown.
            Func<string, bool?, string> addTask = (name, b) =>
            {
                if (b.HasValue)
                {
                    return (b == true ? "[x]" : "[ ]") + name + " ";
                }
                return string.Empty;
            };
            sb.Append(addTask("DelRevDrv", RemoveReverseDirveRegions));
            sb.Append(addTask("TransOdo", TransformOdometer));
            sb.Append(addTask("Rot", RotateTrajectory));
            sb.Append(addTask("ScaleOdo", ScaleOdometer));
            sb.Append(addTask("calibRP", CallibrateRollPitch));
            sb.Append(addTask("calibY", CallibrateYaw));
            return sb.ToString();
        }
    }
}
