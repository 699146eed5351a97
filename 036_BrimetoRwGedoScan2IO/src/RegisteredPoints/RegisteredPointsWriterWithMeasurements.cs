/*
 * Writes registered survey points with track measurements to a delimited text file whose header
 * has coordinate columns but no track-information columns. The constructor writes the header
 * first, and each Write call then appends one row built by the base class's FormatExtended. One
 * overload writes only number, code and coordinates; the other adds track name, chainage, cant,
 * gauge, reference type, offsets and height reference rail.
 */
using System.Globalization;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Side = Brimeto.Rw.Core.Side;

namespace Brimeto.Rw.GedoScan2.IO.RegisteredPoints;

public class RegisteredPointsWriterWithMeasurements : RegisteredPointsWriterBase
{
    public RegisteredPointsWriterWithMeasurements(string filename, UnitDisplayStyle largeDistanceStyle, UnitDisplayStyle smallDistanceStyle, string columnSeparator, NumberFormatInfo nf, GlobalStationFormat globalStationFormat) : base(filename, largeDistanceStyle, smallDistanceStyle, columnSeparator, nf, globalStationFormat)
    {
        // The header goes out in the constructor, ahead of any row, and leaves out the
        // track-information columns.
        string header = Header(coordinates: true, wantTrackInfo: false);
        WriteLine(header);
    }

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
}
