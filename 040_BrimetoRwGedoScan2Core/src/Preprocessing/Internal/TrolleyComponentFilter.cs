/*
 * Defines fixed rectangular zones around trolley components (wheel, corpus sides, strengthening
 * plate, IMU) in a 2D left-rail frame. Two zones are built per instance from the maximum gauge.
 * Scanner points are mapped into that frame by applying the inverse scan-geometry transform of one
 * device, then keeping X and Z.
 */
using System.Runtime.CompilerServices;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.GedoScan2.Core.Preprocessing.Internal;
internal class TrolleyComponentFilter
{
    public static readonly Bounds2D LeftWheel = new Bounds2D(-0.100, 0.010, 0.040, 0.150);
    /// <summary>
    /// `GetExtended(0.03)` uses the same margin as `ExtraSpace`.
    /// </summary>
    public static readonly Bounds2D FixedSideCorpus = new Bounds2D(0.021, 0.052, 0.081, 0.092).GetExtended(0.03);
    public static readonly Bounds2D FixedSideStrengtheningPlate = new Bounds2D(0.060, 0.088, 0.166, 0.100).GetExtended(0.03);
    public static readonly Bounds2D Imu = new Bounds2D(-0.15050, 0.13400, 0.04450, 0.29150).GetExtended(0.03);
    private const double ExtraSpace = 0.03;

    private readonly AffineTransform3D _scannerToLeftRail;
    public TrolleyComponentFilter(ScanGeometry scannerGeometry, int deviceId, double maxGauge)
    {
        // Built once per instance, so each device needs its own filter.
        _scannerToLeftRail = scannerGeometry.InverseTransform(includingIntrinsicRotation: false, deviceId);

        // Shifts the odometer-side rail zone outward with the gauge, so wider tracks move that
        // corpus zone.
        var odometerSideRailPosition = maxGauge + 0.120;
        OdometerSideCorpus = new Bounds2D(0.060, 0.100, odometerSideRailPosition, 0.226)
            .GetExtended(ExtraSpace);
        ExtraLargeGnssTabletPersonFilter = new Bounds2D(-0.065, 0.100, maxGauge + 0.065, 2);
    }
    public Bounds2D OdometerSideCorpus { get; }
    public Bounds2D ExtraLargeGnssTabletPersonFilter { get; }

    /// <summary>
    /// True where the point, seen in the left-rail frame, lies in one of the component zones.
    /// </summary>
    public bool IsTrolleyComponent(Plugins.Models.RawScanPoint p)
    {
        var q = ConvertToLeftRail2D(p);
        return LeftWheel.Contains(q) || FixedSideCorpus.Contains(q) || FixedSideStrengtheningPlate.Contains(q)
               || Imu.Contains(q) || OdometerSideCorpus.Contains(q) || ExtraLargeGnssTabletPersonFilter.Contains(q);
    }


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private Point2D ConvertToLeftRail2D(Plugins.Models.RawScanPoint p)
    {
        var pt = new Point3D(p.X, p.Y, p.Z);
        var trafo = _scannerToLeftRail * pt;
        // Drops Y and keeps X and Z of the transformed point as the 2D coordinates.
        return new Point2D(trafo.X, trafo.Z);
    }

}
