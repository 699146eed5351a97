/*
 * Carries the whole seconds that MotionDetector passes with each SecondElapsed event, computed as
 * the time still left in the window.
 */
namespace Brimeto.Rw.Core.IMU.MotionDetection
{
    using System;

    public class TimeElapsedEventArgs : EventArgs
    {
        public TimeElapsedEventArgs(int seconds)
        {
            this.SecondsElapsed = seconds;
        }

        public int SecondsElapsed { get; private set; }
    }
}
