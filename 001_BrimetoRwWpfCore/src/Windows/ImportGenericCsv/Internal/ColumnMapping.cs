/*
 * Turns one row of text cells into a track centre point, a clockwise inclination and a gauge,
 * using the columns the user has assigned. The constructor scans the columns once and fixes one
 * strategy each for trajectory, inclination and gauge. The Try methods then apply those strategies
 * to every row. Because the strategies are fixed at construction, any change to column usage needs
 * a new instance. Rail columns take precedence over the centreline for the trajectory. An explicit
 * cant or gauge column takes precedence over values derived from the rails.
 */
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.Enums;

namespace Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.Internal;

internal class ColumnMapping
{
    private readonly ImportColumn _leftX;
    private readonly ImportColumn _leftY;
    private readonly ImportColumn _leftZ;

    private readonly ImportColumn _rightX;
    private readonly ImportColumn _rightY;
    private readonly ImportColumn _rightZ;

    private readonly ImportColumn _centerX;
    private readonly ImportColumn _centerY;
    private readonly ImportColumn _centerZ;

    private readonly ImportColumn _gaugeColumn;

    private readonly ImportColumn _inclinationColumn;

    /// <summary>
    /// If several columns carry the same usage, the later one in the array wins. Both cant usages
    /// feed the same field, and their sign is resolved per row in TryMapInclinationFromColumn.
    /// </summary>
    public ColumnMapping(ImportColumn[] columns, double referenceGauge, double baseCant)
    {
        ReferenceGauge = referenceGauge;
        BaseCant = baseCant;

        foreach (var column in columns)
            switch (column.ImportColumnUsage)
            {
                case ImportColumnUsage.LeftRailEasting:
                    _leftX = column;
                    break;
                case ImportColumnUsage.LeftRailNorthing:
                    _leftY = column;
                    break;
                case ImportColumnUsage.LeftRailElevation:
                    _leftZ = column;
                    break;

                case ImportColumnUsage.CenterLineEasting:
                    _centerX = column;
                    break;
                case ImportColumnUsage.CenterLineNorthing:
                    _centerY = column;
                    break;
                case ImportColumnUsage.CenterLineElevation:
                    _centerZ = column;
                    break;

                case ImportColumnUsage.RightRailEasting:
                    _rightX = column;
                    break;
                case ImportColumnUsage.RightRailNorthing:
                    _rightY = column;
                    break;
                case ImportColumnUsage.RightRailElevation:
                    _rightZ = column;
                    break;

                case ImportColumnUsage.CantPositiveOnTheRight:
                case ImportColumnUsage.CantPositiveOnTheLeft:
                    _inclinationColumn = column;
                    break;
                case ImportColumnUsage.Gauge:
                    _gaugeColumn = column;
                    break;
            }

        // A side counts only when all three of its coordinates are mapped. For example, left
        // easting and northing without elevation leaves left false.
        var left = _leftX is not null && _leftY is not null && _leftZ is not null;
        var center = _centerX is not null && _centerY is not null && _centerZ is not null;
        var right = _rightX is not null && _rightY is not null && _rightZ is not null;

        TrajectoryStatus = DetermineTrajectoryStatus(center, left, right);
        InclinationStatus = DetermineInclinationStatus(_inclinationColumn, left, right);
        GaugeStatus = DetermineGaugeStatus(_gaugeColumn, left, right);
    }

    public double ReferenceGauge { get; }

    public double BaseCant { get; }

    public ImportTrajectoryStatus TrajectoryStatus { get; }

    public ImportInclinationStatus InclinationStatus { get; }

    public ImportGaugeStatus GaugeStatus { get; }

    /// <summary>
    /// Only the trajectory can be undefined, because inclination falls back to zero and gauge falls
    /// back to ReferenceGauge.
    /// </summary>
    public bool IsComplete => TrajectoryStatus is not ImportTrajectoryStatus.TrajectoryUndefined;

    public bool TryMapAll(string[] row, out Point3D trackCenter, out double inclinationCw, out double gauge)
    {
        // The single & evaluates all three mappings even after one fails, so every output is
        // filled (NaN or Undefined on failure) and the result is true only if all succeed.
        return
            TryMapTrajectory(row, out trackCenter) &
            TryMapInclination(row, out inclinationCw) &
            TryMapGauge(row, out gauge);
    }

    public bool TryMapTrajectory(string[] row, out Point3D trackCenter)
    {
        switch (TrajectoryStatus)
        {
            case ImportTrajectoryStatus.TrajectoryUndefined:
                trackCenter = Point3D.Undefined;
                return false;
            case ImportTrajectoryStatus.TrajectoryFromCenterLine:
                return TryMapTrajectoryFromCenter(row, out trackCenter);
            case ImportTrajectoryStatus.TrajectoryFromLeftAndRightRail:
                return TryMapTrajectoryFromLeftRight(row, out trackCenter);
            default:
                throw new ArgumentOutOfRangeException(TrajectoryStatus.ToString());
        }
    }

    public bool TryMapInclination(string[] row, out double inclinationCw)
    {
        switch (InclinationStatus)
        {
            case ImportInclinationStatus.InclinationConstantZero:
                inclinationCw = 0;
                return true;
            case ImportInclinationStatus.InclinationFromColumn:
                return TryMapInclinationFromColumn(row, out inclinationCw);
            case ImportInclinationStatus.InclinationFromLeftRightRail:
                return TryMapInclinationFromLeftRight(row, out inclinationCw);
            default:
                throw new ArgumentOutOfRangeException(InclinationStatus.ToString());
        }
    }

    public bool TryMapGauge(string[] row, out double gauge)
    {
        switch (GaugeStatus)
        {
            case ImportGaugeStatus.GaugeConstantLikeReference:
                gauge = ReferenceGauge;
                return true;
            case ImportGaugeStatus.GaugeFromLeftRightRail:
                return TryMapGaugeFromLeftRight(row, out gauge);
            case ImportGaugeStatus.GaugeFromColumn:
                // The gauge is converted by that column's own unit, as for every other column.
                return _gaugeColumn.TryExtractValueFromRow(row, out gauge);
            default:
                throw new ArgumentOutOfRangeException(GaugeStatus.ToString());
        }
    }

    private static ImportTrajectoryStatus DetermineTrajectoryStatus(bool center, bool left, bool right)
    {
        // When both rails and the centreline are fully mapped, the rail midpoint wins and the
        // centre columns are ignored.
        if (left && right) return ImportTrajectoryStatus.TrajectoryFromLeftAndRightRail;
        if (center) return ImportTrajectoryStatus.TrajectoryFromCenterLine;
        return ImportTrajectoryStatus.TrajectoryUndefined;
    }

    private static ImportInclinationStatus DetermineInclinationStatus(ImportColumn? inclColumn, bool left, bool right)
    {
        // A cant column overrides rail-derived inclination. With neither available, every row gets
        // zero.
        if (inclColumn is not null) return ImportInclinationStatus.InclinationFromColumn;
        if (left && right) return ImportInclinationStatus.InclinationFromLeftRightRail;
        return ImportInclinationStatus.InclinationConstantZero;
    }

    private static ImportGaugeStatus DetermineGaugeStatus(ImportColumn? gaugeColumn, bool left, bool right)
    {
        // A gauge column overrides the rail distance. With neither available, every row gets
        // ReferenceGauge.
        if (gaugeColumn is not null) return ImportGaugeStatus.GaugeFromColumn;
        if (left && right) return ImportGaugeStatus.GaugeFromLeftRightRail;
        return ImportGaugeStatus.GaugeConstantLikeReference;
    }

    private bool TryMapTrajectoryFromCenter(string[] row, out Point3D trackCenter)
    {
        // The null-forgiving operators rely on TrajectoryStatus being centreline only when all
        // three centre columns were found.
        if (_centerX!.TryExtractValueFromRow(row, out var x) &&
            _centerY!.TryExtractValueFromRow(row, out var y) &&
            _centerZ!.TryExtractValueFromRow(row, out var z))
        {
            trackCenter = new Point3D(x, y, z);
            return true;
        }

        trackCenter = Point3D.Undefined;
        return false;
    }

    private bool TryMapTrajectoryFromLeftRight(string[] row, out Point3D trackCenter)
    {
        if (_leftX!.TryExtractValueFromRow(row, out var leftX) &&
            _leftY!.TryExtractValueFromRow(row, out var leftY) &&
            _leftZ!.TryExtractValueFromRow(row, out var leftZ) &&
            _rightX!.TryExtractValueFromRow(row, out var rightX) &&
            _rightY!.TryExtractValueFromRow(row, out var rightY) &&
            _rightZ!.TryExtractValueFromRow(row, out var rightZ))
        {
            // The midpoint of the two rail points: left (10, 20, 5) and right (12, 20, 5.1) give a
            // centre of (11, 20, 5.05).
            var x = (leftX + rightX) / 2;
            var y = (leftY + rightY) / 2;
            var z = (leftZ + rightZ) / 2;

            trackCenter = new Point3D(x, y, z);
            return true;
        }

        trackCenter = Point3D.Undefined;
        return false;
    }

    private bool TryMapInclinationFromColumn(string[] row, out double inclinationCw)
    {
        if (!_inclinationColumn!.TryExtractValueFromRow(row, out var inclination))
        {
            inclinationCw = double.NaN;
            return false;
        }

        // Right-positive cant is kept as read and left-positive cant is negated, so both usages
        // yield the same clockwise sign.
        switch (_inclinationColumn.ImportColumnUsage)
        {
            case ImportColumnUsage.CantPositiveOnTheRight:
                inclinationCw = inclination;
                break;
            case ImportColumnUsage.CantPositiveOnTheLeft:
                inclinationCw = -inclination;
                break;
            default:
                throw new InvalidOperationException(_inclinationColumn.ImportColumnUsage.ToString());
        }

        // A cant given as a distance is a height difference over BaseCant, turned into an angle
        // with Asin. For example, 0.105 over a base cant of 1.05 gives asin(0.1) ≈ 0.1002. Angle
        // units pass through after the column's unit conversion.
        if (_inclinationColumn.Unit.IsDistance())
            inclinationCw = Math.Asin(inclinationCw / BaseCant);

        return true;
    }

    private bool TryMapInclinationFromLeftRight(string[] row, out double inclinationCw)
    {
        if (_leftX!.TryExtractValueFromRow(row, out var leftX) &&
            _leftY!.TryExtractValueFromRow(row, out var leftY) &&
            _leftZ!.TryExtractValueFromRow(row, out var leftZ) &&
            _rightX!.TryExtractValueFromRow(row, out var rightX) &&
            _rightY!.TryExtractValueFromRow(row, out var rightY) &&
            _rightZ!.TryExtractValueFromRow(row, out var rightZ))
        {
            // Only the plan distance between the rails is used as the divisor of the height
            // difference.
            var dx = rightX - leftX;
            var dy = rightY - leftY;
            var d = Math.Sqrt(dx * dx + dy * dy);

            // Skips rows whose rail points coincide in plan, which would otherwise divide by zero.
            if (d > double.Epsilon)
            {
                var z = (rightZ - leftZ) / d;
                // Ratios outside the open range -0.2 to 0.2 reject the row. For example, a plan
                // distance of 1.5 with a height difference of 0.15 gives 0.1 and is accepted,
                // while a height difference of 0.3 gives exactly 0.2 and is rejected.
                if (-0.2 < z && z < 0.2)
                {
                    inclinationCw = Math.Atan(z);
                    return true;
                }
            }
        }

        inclinationCw = double.NaN;
        return false;
    }

    private bool TryMapGaugeFromLeftRight(string[] row, out double gauge)
    {
        if (_leftX!.TryExtractValueFromRow(row, out var leftX) &&
            _leftY!.TryExtractValueFromRow(row, out var leftY) &&
            _leftZ!.TryExtractValueFromRow(row, out var leftZ) &&
            _rightX!.TryExtractValueFromRow(row, out var rightX) &&
            _rightY!.TryExtractValueFromRow(row, out var rightY) &&
            _rightZ!.TryExtractValueFromRow(row, out var rightZ))
        {
            var dx = rightX - leftX;
            var dy = rightY - leftY;
            var dz = rightZ - leftZ;

            // The gauge is the full 3D distance between the rail points. For example, dx 1.435, dy
            // 0 and dz 0 give 1.435. A zero distance fails the row.
            gauge = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            if (gauge > double.Epsilon)
                return true;
        }

        gauge = double.NaN;
        return false;
    }
}
