/*
 * Writes points with number, code and coordinates only, under a header of those columns, e.g. the
 * vertices of a registered object line.
 */
using System.Globalization;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.GedoScan2.IO.RegisteredPoints;

public class RegisteredPointsWriterSimple : RegisteredPointsWriterBase
{
    public RegisteredPointsWriterSimple(string filename, UnitDisplayStyle distanceStyle, string columnSeparator, NumberFormatInfo nf, GlobalStationFormat globalStationFormat) : base(filename, distanceStyle, distanceStyle, columnSeparator, nf, globalStationFormat)
    {
        WriteLine(PointHeader());
    }

    public void Write(string pointNo, string code, Point3D point)
    {
        WriteLine(FormatExtended(pointNo, code, point));
    }
}
