/*
 * Carries the LevelingData that MotionDetector publishes when a still window completes; a null
 * value throws.
 */
namespace Brimeto.Rw.Core.IMU.MotionDetection
{
    using System;
    using Models.Measurements;

    public class LevelingAvailableEventArgs : EventArgs
    {
        public LevelingAvailableEventArgs(LevelingData leveling)
        {
            this.Leveling = leveling ?? throw new ArgumentNullException();
        }

        public LevelingData Leveling { get; private set; }
    }
}
