/*
 * Builds design-time detection results from a seeded random sequence. Each new instance continues
 * a chain of track samples from the previous one through the shared static `_previous`, so
 * consecutive samples form a wandering track. The fixed seed and the shared state mean the output
 * depends on how many instances were built before.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector;

using Brimeto.Rw.Core;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.RailDetection;

/// <summary>
/// A junk data generator for design-time
/// </summary>
internal class DesignTimeDetectionResult : DetectionResult
{
    private static readonly Random Rnd = new(42);
    private const double DemoGauge = 1.435;
    private const double DemoCantBase = 1.5;

    private static LocalTrackData? _previous;

    /// <summary>
    /// The base constructor receives a new track sample and a second value in [0.5, 1.0). The
    /// sample is drawn first because arguments are evaluated in order.
    /// </summary>
    public DesignTimeDetectionResult()
        : base(RandomTrackData(), .5 + Rnd.NextDouble() / 2)
    {
    }

    private static LocalTrackData RandomTrackData()
    {
        CoordinateSystem3D nextSamplingCoordinateSystem;
        Point3D nextSamplingLocation;

        if (_previous == null)
        {
            nextSamplingCoordinateSystem = RandomSystem();
            nextSamplingLocation = RandomPoint();
        }
        else
        {
            // The previous axes are turned about their `Axis3` by an angle in [-0.25, 0.25). The
            // new system is built from column 2 of the composed rotation, with a second argument
            // in [-0.17, 0.17).
            var inheritedAxis3 = _previous.CoordinateSystem;
            var rotation = .5 * Rnd.NextDouble() - .25;
            var B = Matrix3D.Rotate(inheritedAxis3.Axis3, rotation);
            B = inheritedAxis3.GetRotation() * B;
            var pitch = .34 * Rnd.NextDouble() - .17;

            nextSamplingCoordinateSystem = new CoordinateSystem3D(B.Column(2), pitch);
            // `linearMovement` lies in [1, 2). The point moves that far along both the old and the
            // new `Axis2`, so at most about 4 per step.
            var linearMovement = 1 + Rnd.NextDouble();
            nextSamplingLocation = _previous.TrackCenter + linearMovement * inheritedAxis3.Axis2 +
                linearMovement * nextSamplingCoordinateSystem.Axis2;
        }

        // The gauge falls in [1.432, 1.442).
        var gauge = DemoGauge + .01 * Rnd.NextDouble() - .003;
        // The chainage starts at 0 and then adds the straight-line distance from the previous
        // centre.
        return _previous = new LocalTrackData(_previous is not null
            ? _previous.LocalChainageEstimate + _previous.TrackCenter.Distance(nextSamplingLocation)
            : 0, nextSamplingCoordinateSystem, nextSamplingLocation, gauge, DemoCantBase);
    }

    private static CoordinateSystem3D RandomSystem()
    {
        // A normalized pair of Gaussian values gives a uniformly random horizontal direction. A
        // small z in [-0.05, 0.05) is added before normalizing again.
        var a = Rnd.NextGaussian();
        var b = Rnd.NextGaussian();
        var v = new Vector2D(a, b).Normalize();
        var zval = Rnd.NextDouble() * .1 - .05;
        var axis3 = new Vector3D(v.X, v.Y, zval).Normalize();
        var roll = .34 * Rnd.NextDouble() - .17;
        return new CoordinateSystem3D(axis3, roll);
    }

    private static Point3D RandomPoint()
    {
        // The coordinates are uniform in [0, 4.4e7), [0, 5.5e7) and [0, 600).
        return new Point3D(Rnd.NextDouble() * 4.4e7, Rnd.NextDouble() * 5.5e7, Rnd.NextDouble() * 600);
    }
}
