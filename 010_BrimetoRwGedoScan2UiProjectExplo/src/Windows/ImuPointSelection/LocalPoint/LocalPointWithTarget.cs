/*
 * Immutable pair of a picked 3D coordinate and the target's lateral and height offsets relative to
 * it, where NaN marks a missing part.
 */
using System.Runtime.CompilerServices;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.LocalPoint
{
    /// <summary>
    /// Contains a 3D coordinates and a target offset to this coordinate.
    /// </summary>
    public readonly struct LocalPointWithTarget
    {
        /// <summary>
        /// An undefined point with undefined offsets
        /// </summary>
        public static LocalPointWithTarget Undefined => new(Point3D.Undefined, new(double.NaN, double.NaN));

        /// <param name="coordinate">Coordinates of the selected point</param>
        /// <param name="targetOffset">Target offset, lateral and height</param>
        public LocalPointWithTarget(Point3D coordinate, CoordinateOffset targetOffset)
        {
            Coordinate = coordinate;
            TargetOffset = targetOffset;
        }

        /// <summary>
        /// Coordinates of the selected point
        /// </summary>
        public Point3D Coordinate { get; }

        /// <summary>
        /// Target offset, lateral and height
        /// </summary>
        public CoordinateOffset TargetOffset { get; }

        /// <summary>
        /// Any missing part makes the whole point undefined, so a valid coordinate with a NaN
        /// height offset still counts as undefined.
        /// </summary>
        public bool IsUndefined => Coordinate.IsUndefined || double.IsNaN(TargetOffset.Lateral) || double.IsNaN(TargetOffset.Height);

        public override string ToString()
        {
            // The coordinate's text is followed directly by "offset" and the offset's own text,
            // with no separator before the offset.
            return $"{Coordinate} offset{TargetOffset}";
        }
    }
}
