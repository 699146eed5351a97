/*
 * Converts between a camera direction vector and a pair of angles in degrees; each method undoes
 * the other.
 */
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Wpf.Core;

/// <summary>
/// Looking horizontal and vertical directions of the Player Camera in the 3D View
/// </summary>
public readonly struct LookingDirectionAngles
{
    /// <summary>
    /// Calculates Looking horizontal and vertical angles based on Player Camera direction vector
    /// </summary>
    /// <param name="direction">Direction vector of Player Camera</param>
    /// <returns>Looking horizontal and vertical angles pair</returns>
    public static (double horizontalAngleDeg, double verticalAngleDeg) VectorToAngles(Vector3D direction)
    {
        // Negating X and Y puts compass zero on the negative Y axis: (0, -1, 0) gives 0 degrees
        // and (-1, 0, 0) gives 90. Vector length does not matter.
        var horizontalAngleRad = Math.Atan2(-direction.X, -direction.Y);
        var verticalAngleRad = Math.Atan2(direction.Z, Math.Sqrt(direction.X * direction.X + direction.Y * direction.Y));
        var horizontalAngleDeg = Angle.FromRad(horizontalAngleRad).Deg;
        // The vertical angle is 90 minus the elevation, so a level vector gives 90 and (0, 0, 1)
        // gives 0.
        var verticalAngleDeg = 90d - Angle.FromRad(verticalAngleRad).Deg;

        return (horizontalAngleDeg, verticalAngleDeg);
    }

    /// <summary>
    /// Converts Player Camera looking horizontal and vertical angles to a direction vector
    /// </summary>
    /// <param name="horizontalAngleDeg">
    /// Horizontal angle in degrees.
    /// Comes clockwise from north = 0 degrees, east = 90 degrees, south = 180 degrees, and west = 270 degrees.
    /// </param>
    /// <param name="verticalAngleDeg">
    /// Vertical angle in degrees.
    /// Slope angle from horizontal. Angles greater than zero indicate downward slopes.
    /// </param>
    /// <returns>Direction vector</returns>
    public static Vector3D AnglesToVector(double horizontalAngleDeg, double verticalAngleDeg)
    {
        var horizontalAngleRad = Angle.FromDeg(horizontalAngleDeg).Rad;
        var verticalAngleRad = Angle.FromDeg(90 - verticalAngleDeg).Rad;

        var x = Math.Cos(verticalAngleRad) * Math.Cos(horizontalAngleRad);
        var y = Math.Cos(verticalAngleRad) * Math.Sin(horizontalAngleRad);
        var z = Math.Sin(verticalAngleRad);

        // Angles (90, 90) give x = 0, y = 1, z = 0, so the result is (-1, 0, 0), which converts
        // back to (90, 90).
        return new Vector3D(-y, -x, z);
    }
}
