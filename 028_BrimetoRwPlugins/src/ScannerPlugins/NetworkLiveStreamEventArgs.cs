/*
 * Base class for event data that carries one batch of scan points from a live device stream, along
 * with its time. Subclasses decide how the points are stored and produced. Consumers choose a
 * synchronous or awaitable 2D array, whose every argument defaults to 1, or a 3D point sequence.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Plugins.ScannerPlugins
{
    /// <summary>
    /// Defines the args for received (grouped) scan points of a given
    /// network live stream device (or another source).
    /// </summary>
    public abstract class NetworkLiveStreamEventArgs : EventArgs
    {
        /// <summary>
        /// Creates a new instance of args for grouped scans points.
        /// </summary>
        /// <param name="timestampSeconds">
        /// The timestamp, preferable in linux epoch seconds.
        /// </param>
        protected NetworkLiveStreamEventArgs(double timestampSeconds)
        {
            // Stored as given; nothing checks the epoch or the unit, so consumers rely on the
            // subclass supplying seconds.
            TimestampSeconds = timestampSeconds;
        }

        /// <summary>
        /// Gets the (linux epoch) time stamp
        /// </summary>
        public double TimestampSeconds { get; }

        /// <summary>
        /// Gets the array of scan points (to the 2D scatter plot).
        /// </summary>
        public abstract ScanPoint2D[] GetScanPoints2D(int every = 1);

        /// <summary>
        /// Gets the array of scan points (to the 2D scatter plot).
        /// </summary>
        public abstract Task<ScanPoint2D[]> GetScanPoints2DAsync(int every = 1);

        /// <summary>
        /// Defines a stream of 3dpoints, not ScanPoint Arrays.
        /// </summary>
        public abstract IEnumerable<Point3D> GetScanPoints3D();
    }
}
