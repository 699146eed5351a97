/*
 * Contract for a scanner head turning about a horizontal or vertical axis. A caller either starts
 * a turn with BeginRotatingTo and polls IsRotating, or uses RotateTo. GetRotationAngle then reads
 * the angle per axis.
 */
using System.Linq;
using System.ComponentModel.Composition;

namespace Brimeto.Rw.Plugins.ScannerPlugins
{
    /// <summary>
    /// Unknown is first and so the default value; Horizontal or Vertical picks the axis to move or
    /// read.
    /// </summary>
    public enum RotationOrientation
    {
        Unknown,
        Horizontal,
        Vertical,
    }

    /// <summary>
    /// At protocol level, angles are radians. The vertical range, -π/2 to 5π/2, is 3π wide, so one
    /// vertical direction can appear as two values differing by 2π, e.g. π/4 and 9π/4. A speed set
    /// with SetHorizontalRotationSpeed applies only from the next scan.
    /// </summary>
    public interface IScannerRotating
    {
        /// <summary>
        /// Begins rotating from the current location to the setpoint.  Non-blocking.
        /// </summary>
        void BeginRotatingTo(RotationOrientation orientation, double angle);

        /// <summary>
        /// Returns whether the scanner is rotating.
        /// </summary>
        bool IsRotating();

        /// <summary>
        /// Triggers the scanner to rotate the scanner to the specified orientation and angle.
        /// </summary>
        void RotateTo(RotationOrientation orientation, double angle);

        /// <summary>
        /// Gets the rotation angle of the scanner around the given rotation axis.
        /// </summary>
        /// <remarks>
        /// On an SX10, the values used at the protocol level correspond to the following:
        ///     - Horizontal returns a horizontal rotation in radians between -Pi and Pi.
        ///       The upper half of this range is between 0 and Pi and the lower half between Pi and 0
        ///     - Vertical returns a vertical rotation angle in radians between -Pi/2 and 5Pi/2.
        ///       The upper half of this range is between 0 and Pi and the lower half between Pi and 2Pi
        /// </remarks>
        double GetRotationAngle(RotationOrientation orientation);

        /// <summary>
        /// Sets the horizontal scan rotation speed.  Takes effect when starting a scan.
        /// </summary>
        /// <param name="radPerSecond">The horizontal scanning rotation speed, in radians per second.</param>
        void SetHorizontalRotationSpeed(double radPerSecond);
    }
}
