/*
 * Base of the registered point writers: opens the text file, builds the header and formats one
 * row per point with the given column separator, number format, unit styles and station notation.
 * Point columns come first (number, code, coordinates), then the track measurement columns, then
 * the left rail, track centre and right rail positions where the caller passes them.
 */
using System.Globalization;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Side = Brimeto.Rw.Core.Side;

namespace Brimeto.Rw.GedoScan2.IO.RegisteredPoints;

/// <summary>
/// Formats registered points as separator-joined text rows and writes them to a file opened in the
/// constructor, and keeps the writer until Dispose. Derived writers first write a header from
/// PointHeader or Header and then rows built by the FormatExtended overloads, passed to WriteLine.
/// Coordinates, chainage and rail positions use the large distance style, while cant, gauge,
/// offsets and the gradient height use the small one. The names in GetHeader follow the same order
/// as the values FormatExtended emits.
/// </summary>
public abstract class RegisteredPointsWriterBase : IDisposable
{
    /// <summary>
    /// The writer is owned by this instance: it is created in the constructor and released only by
    /// Dispose.
    /// </summary>
    private readonly StreamWriter _writer;
    private readonly UnitDisplayStyle _largeDistanceStyle;
    private readonly UnitDisplayStyle _smallDistanceStyle;
    private readonly string _columnSeparator;
    private readonly NumberFormatInfo _nf;
    private readonly GlobalStationFormat _globalStationFormat;

    /// <summary>
    /// new StreamWriter(filename) creates the file, or overwrites an existing one, using UTF-8
    /// without a byte order mark.
    /// </summary>
    protected RegisteredPointsWriterBase(string filename, UnitDisplayStyle largeDistanceStyle, UnitDisplayStyle smallDistanceStyle, string columnSeparator, NumberFormatInfo nf, GlobalStationFormat globalStationFormat)
    {
        _writer = new StreamWriter(filename);
        _largeDistanceStyle = largeDistanceStyle;
        _smallDistanceStyle = smallDistanceStyle;
        _columnSeparator = columnSeparator;
        _nf = nf;
        _globalStationFormat = globalStationFormat;
    }

    /// <summary>
    /// Header line: coordinates in the large distance unit, track values in the small one; with
    /// wantTrackInfo the rail and centre position columns follow.
    /// </summary>
    public static string GetHeader(bool coordinates, UnitDisplayStyle largeDistanceStyle, UnitDisplayStyle smallDistanceStyle, string columnSeparator, bool wantTrackInfo)
    {
        string large = largeDistanceStyle.Unit.Symbol();
        string small = smallDistanceStyle.Unit.Symbol();
        // The track columns always follow the point columns, 15 of them, in the same order as the
        // row overload that takes the track values.
        var columns = PointHeaderColumns(coordinates, large);
        columns.AddRange(new[]
        {
            "Track", $"Chainage [{large}]", $"Cant [{small}]", $"Gauge [{small}]", "ReferenceType",
            $"CenterLateral [{small}]", $"CenterHeight [{small}]", $"CenterLateralVerticalUp [{small}]", $"CenterHeightVerticalUp [{small}]",
            $"NearLateral [{small}]", $"NearHeight [{small}]", $"NearLateralVerticalUp [{small}]", $"NearHeightVerticalUp [{small}]",
            $"HeightOffsetToGradient [{small}]", "HeightRefRail"
        });
        // With coordinates and wantTrackInfo, the header has 5 + 15 + 9 = 29 columns.
        if (wantTrackInfo)
        {
            foreach (string name in new[] { "LeftRail", "TrackCenter", "RightRail" })
            {
                columns.AddRange(new[] { $"{name}X [{large}]", $"{name}Y [{large}]", $"{name}Z [{large}]" });
            }
        }

        // string.Join puts the separator only between names, so there is no trailing separator.
        return string.Join(columnSeparator, columns);
    }

    /// <summary>
    /// Shared by the static GetHeader and the instance PointHeader, so both start with the same
    /// names.
    /// </summary>
    private static List<string> PointHeaderColumns(bool coordinates, string unit)
    {
        var columns = new List<string> { "PointNo", "Code" };
        if (coordinates)
        {
            columns.AddRange(new[] { $"X [{unit}]", $"Y [{unit}]", $"Z [{unit}]" });
        }

        return columns;
    }

    /// <summary>
    /// Header line of the point columns alone: number, code and coordinates.
    /// </summary>
    protected string PointHeader()
    {
        // The coordinates are always included, which matches the short FormatExtended overload
        // that writes the number, the code and X, Y, Z.
        return string.Join(_columnSeparator, PointHeaderColumns(true, _largeDistanceStyle.Unit.Symbol()));
    }

    protected string Header(bool coordinates, bool wantTrackInfo)
    {
        return GetHeader(coordinates, _largeDistanceStyle, _smallDistanceStyle, _columnSeparator, wantTrackInfo);
    }

    /// <summary>
    /// The text is buffered by the StreamWriter and reaches the file when the writer flushes or is
    /// disposed.
    /// </summary>
    protected void WriteLine(string line)
    {
        _writer.WriteLine(line);
    }

    protected string FormatExtended(string pointNo, string code, Point3D point)
    {
        return string.Join(_columnSeparator, PointColumns(pointNo, code, point));
    }

    protected string FormatExtended(string pointNo, string code, Point3D point,
                                    string trackName, Station chainage, double signedCant, double gauge, string referenceType,
                                    CoordinateOffset centerLineOffsetPerpendicular, CoordinateOffset centerLineOffsetVerticalUp, CoordinateOffset nearOffsetPerpendicular, CoordinateOffset nearOffsetVerticalUp, double heightOffsetToGradient, Side heightRefRail)
    {
        var columns = PointColumns(pointNo, code, point);
        columns.Add(trackName);
        // The chainage uses the global station format together with the large distance style,
        // while the cant and gauge below use the small style.
        columns.Add(chainage.Format(_globalStationFormat, _largeDistanceStyle, _nf));
        columns.Add(_smallDistanceStyle.Format(signedCant, _nf));
        columns.Add(_smallDistanceStyle.Format(gauge, _nf));
        columns.Add(referenceType);
        // Each offset adds its lateral value and then its height, giving eight columns that match
        // the Center and Near header names in order.
        foreach (CoordinateOffset offset in new[] { centerLineOffsetPerpendicular, centerLineOffsetVerticalUp, nearOffsetPerpendicular, nearOffsetVerticalUp })
        {
            columns.Add(_smallDistanceStyle.Format(offset.Lateral, _nf));
            columns.Add(_smallDistanceStyle.Format(offset.Height, _nf));
        }

        columns.Add(_smallDistanceStyle.Format(heightOffsetToGradient, _nf));
        columns.Add(Format(heightRefRail));
        return string.Join(_columnSeparator, columns);
    }

    protected string FormatExtended(string pointNo, string code, Point3D point,
                                    string trackName, Station chainage, double signedCant, double gauge, string referenceType,
                                    CoordinateOffset centerLineOffsetPerpendicular, CoordinateOffset centerLineOffsetVerticalUp, CoordinateOffset nearOffsetPerpendicular, CoordinateOffset nearOffsetVerticalUp, double heightOffsetToGradient, Side heightRefRail,
                                    Point3D leftRailAtInnerEdge, Point3D trackCenter, Point3D rightRailAtInnerEdge)
    {
        // The shorter overload produces the first 20 columns as one joined string. Adding it as a
        // single list element and joining again puts exactly one separator before the nine rail
        // and centre coordinates.
        string formatted = FormatExtended(pointNo, code, point, trackName, chainage, signedCant, gauge, referenceType,
            centerLineOffsetPerpendicular, centerLineOffsetVerticalUp, nearOffsetPerpendicular, nearOffsetVerticalUp, heightOffsetToGradient, heightRefRail);
        var columns = new List<string> { formatted };
        foreach (Point3D p in new[] { leftRailAtInnerEdge, trackCenter, rightRailAtInnerEdge })
        {
            columns.AddRange(Coordinates(p));
        }

        return string.Join(_columnSeparator, columns);
    }

    private List<string> PointColumns(string pointNo, string code, Point3D point)
    {
        var columns = new List<string> { pointNo, code };
        columns.AddRange(Coordinates(point));
        return columns;
    }

    /// <summary>
    /// The values are X, Y, Z, each formatted with the large distance style.
    /// </summary>
    private IEnumerable<string> Coordinates(Point3D p)
    {
        return new[] { p.X, p.Y, p.Z }.Select(v => Format(v, _largeDistanceStyle, _nf));
    }

    /// <summary>
    /// This is public and static so that other code can format a value the same way the rows do.
    /// </summary>
    public static string Format(double value, UnitDisplayStyle style, NumberFormatInfo nf)
    {
        return style.Format(value, nf);
    }

    public static string Format(Side side)
    {
        // This gives the enum member name, or its number when the value matches no named member.
        return side.ToString();
    }

    public void Dispose()
    {
        // Disposing flushes the buffered rows and closes the file, so a writer that is never
        // disposed may leave rows unwritten.
        _writer.Dispose();
    }
}
