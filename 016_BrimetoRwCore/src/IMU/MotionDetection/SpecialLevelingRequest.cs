/*
 * Asks MotionDetector for one window of Duration seconds, optionally published even when the
 * previous result is under a minute old.
 */
namespace Brimeto.Rw.Core.IMU.MotionDetection
{
    public class SpecialLevelingRequest
    {
        public SpecialLevelingRequest(int duration, bool ignoreWaitingPeriod)
        {
            this.Duration = duration;
            this.IgnoreWaitingPeriod = ignoreWaitingPeriod;
        }

        public int Duration { get; private set; }

        public bool IgnoreWaitingPeriod { get; private set; }
    }
}
