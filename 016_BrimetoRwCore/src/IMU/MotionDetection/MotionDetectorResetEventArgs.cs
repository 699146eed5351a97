/*
 * Carries the text MotionDetector gives for clearing its statistics, such as the limit that was
 * exceeded.
 */
namespace Brimeto.Rw.Core.IMU.MotionDetection
{
    using System;

    public class MotionDetectorResetEventArgs : EventArgs
    {
        public MotionDetectorResetEventArgs(string reason)
        {
            this.Reason = reason;
        }

        public string Reason { get; private set; }
    }
}
