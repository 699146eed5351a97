/*
 * Builds a temporary trolley, profiler, prism and adapter model from the given dimensions, then
 * measures the prism with a single profiler reading of distance and angle theta. The profiler
 * turns that reading into a point in the origin frame. The trolley then turns that point back into
 * its own coordinate system, with the abscissa corrected and the ordinate taken as absolute. No
 * state is kept between calls, because each call creates fresh device objects.
 */
using Brimeto.Rw.Core.Devices;
using Brimeto.Rw.Core.Devices.Adapters;
using Brimeto.Rw.Core.Devices.Profilers;
using Brimeto.Rw.Core.Devices.Prisms;
using Brimeto.Rw.Core.Devices.Trolleys;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.GedoOffice.DbAdapter.Internal;

internal static class Profiler {
    /// <param name="refGauge">Reference <see cref="GEDOCE20.ReferenceGauge"/></param>
    /// <param name="trolleyDq">Trolley <see cref="PickUpPoint.Dq"/></param>
    /// <param name="trolleyDh">Trolley <see cref="PickUpPoint.Dh"/></param>
    /// <param name="profilerDq">Profiler <see cref="PickUpPoint.Dq"/></param>
    /// <param name="profilerDh">Profiler <see cref="PickUpPoint.Dh"/></param>
    /// <param name="profilerDc">Profiler <see cref="GEDOProfiler20.Ds"/></param>
    /// <param name="targetHeight">Adapter <see cref="Adapter.Dh"/></param>
    /// <param name="targetPc">Prism <see cref="Prism.PrismConstant"/></param>
    /// <param name="inclination">Inclination in rad</param>
    /// <param name="distance">Distance in meter</param>
    /// <param name="theta">Profiler.Theta</param>
    public static CoordinateOffset3D ComputeOffset(
        double refGauge, double trolleyDq, double trolleyDh,
        double profilerDq, double profilerDh, double profilerDc,
        double targetHeight, double targetPc,
        double inclination, double distance, Angle theta) {
        // Trolley
        var cart = new GEDOCE20 {
            ReferenceGauge = refGauge,
            TrolleyGauge = refGauge
        };
        // The profiler below is mounted on this center pickup point, so its Dq and Dh are set
        // before the profiler is built from it.
        cart.PickUpPointCenter.Dq = trolleyDq;
        cart.PickUpPointCenter.Dh = trolleyDh;
        // The inclination arrives in radians and becomes the cart's tilt, which the later
        // conversion into the trolley frame uses.
        cart.InclinationValue = Angle.FromRad(inclination);

        // Profiler
        var profiler = new GEDOProfiler20 {
            PickUpPoint = cart.PickUpPointCenter,
            Dq = profilerDq,
            Dh = profilerDh,
            Ds = profilerDc
        };

        // Target
        var target = new Prism {
            PrismConstant = targetPc
        };
        var adapter = new Adapter {
            Dh = targetHeight
        };
        // The prism hangs on the adapter's extension point, so the target height reaches the prism
        // through the adapter.
        target.PickUpPoint = adapter.PupExtension;

        // and measuring it
        var po = profiler.CalculateToOrigin(distance, theta, target);

        // target to trolley
        var pt = cart.ConvertFromOrigin(po,
            Abscissa.Corrected, Ordinate.AsAbs, CoordinateSystem.Trolley);
        // Copies the trolley-frame X, Y and Z into the returned offset.
        return new CoordinateOffset3D(pt.X, pt.Y, pt.Z);
    }
}
