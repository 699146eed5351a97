/*
 * Writes registered survey points to a delimited text file whose header carries both coordinate
 * and track-information columns. The constructor writes that header before any point line, so
 * every later Write call appends a row under it. Each overload builds its row with the base
 * class's FormatExtended and writes it as one line. The overloads differ only in how much track
 * data they supply: the point only, the point with track measurements, or the point with
 * measurements plus left rail, track centre and right rail positions.
 */
using System.Globalization;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Side = Brimeto.Rw.Core.Side;

namespace Brimeto.Rw.GedoScan2.IO.RegisteredPoints;

public class RegisteredPointsWriterTrackAndMeasurement : RegisteredPointsWriterBase
{
    public RegisteredPointsWriterTrackAndMeasurement(string filename, UnitDisplayStyle largeDistanceStyle, UnitDisplayStyle smallDistanceStyle, string columnSeparator, NumberFormatInfo nf, GlobalStationFormat globalStationFormat) : base(filename, largeDistanceStyle, smallDistanceStyle, columnSeparator, nf, globalStationFormat)
    {
        // The header is written in the constructor so it is always the file's first line, ahead of
        // any row from Write.
        string header = Header(coordinates: true, wantTrackInfo: true);
        WriteLine(header);
    }

    /// <summary>
    /// Writes a row with only number, code and coordinates; this writer's header still declares the
    /// track columns.
    /// </summary>
    public void Write(string pointNo, string code, Point3D point)
    {
        string formatted = FormatExtended(pointNo, code, point);
        WriteLine(formatted);
    }

    public void Write(string ptNo, string code, Point3D point,
                      string trackName, Station chainage, double signedCant, double gauge, string referenceType,
                      CoordinateOffset centerLineOffsetPerpendicular, CoordinateOffset centerLineOffsetVerticalUp, CoordinateOffset nearOffsetPerpendicular, CoordinateOffset nearOffsetVerticalUp, double heightOffsetToGradient, Side heightRefRail)
    {
        string formatted = FormatExtended(ptNo, code, point, trackName, chainage, signedCant, gauge, referenceType, centerLineOffsetPerpendicular, centerLineOffsetVerticalUp, nearOffsetPerpendicular, nearOffsetVerticalUp, heightOffsetToGradient, heightRefRail);
        WriteLine(formatted);
    }

    /// <summary>
    /// Unlike the other overloads, this one rejects a null trackInfo before formatting.
    /// </summary>
    public void Write(string ptNo, string code, Point3D point,
                      string trackName, Station chainage, double signedCant, double gauge, string referenceType,
                      CoordinateOffset centerLineOffsetPerpendicular, CoordinateOffset centerLineOffsetVerticalUp, CoordinateOffset nearOffsetPerpendicular, CoordinateOffset nearOffsetVerticalUp, double heightOffsetToGradient, Side heightRefRail, ITrackInfo trackInfo)
    {
        if (trackInfo == null) throw new ArgumentNullException(nameof(trackInfo));
        // Passes the track's left rail, centre and right rail points to the same formatting as the
        // overload that takes them as separate points.
        string formatted = FormatExtended(ptNo, code, point, trackName, chainage, signedCant, gauge, referenceType, centerLineOffsetPerpendicular, centerLineOffsetVerticalUp, nearOffsetPerpendicular, nearOffsetVerticalUp, heightOffsetToGradient, heightRefRail, trackInfo.LeftRailAtInnerEdge, trackInfo.TrackCenter, trackInfo.RightRailAtInnerEdge);
        WriteLine(formatted);
    }

    public void Write(string ptNo, string code, Point3D point,
                      string trackName, Station chainage, double signedCant, double gauge, string referenceType,
                      CoordinateOffset centerLineOffsetPerpendicular, CoordinateOffset centerLineOffsetVerticalUp, CoordinateOffset nearOffsetPerpendicular, CoordinateOffset nearOffsetVerticalUp, double heightOffsetToGradient, Side heightRefRail, Point3D leftRailAtInnerEdge, Point3D trackCenter, Point3D rightRailAtInnerEdge)
    {
        string formatted = FormatExtended(ptNo, code, point, trackName, chainage, signedCant, gauge, referenceType, centerLineOffsetPerpendicular, centerLineOffsetVerticalUp, nearOffsetPerpendicular, nearOffsetVerticalUp, heightOffsetToGradient, heightRefRail, leftRailAtInnerEdge, trackCenter, rightRailAtInnerEdge);
        WriteLine(formatted);
    }
}
