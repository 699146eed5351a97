/*
 * Reads and writes the registered points of a 3D analysis (registeredpoints.rp) as a System.Text.Json
 * array: per point its number, code, position, creation time and the stored measurement values.
 * Reading a missing file gives no points; a file that cannot be read or parsed gives null, so the
 * caller can fall back to its backup.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Side = Brimeto.Rw.Core.Side;

namespace Brimeto.Rw.GedoScan2.IO.RegisteredPoints;

/// <summary>
/// Converts registered points to and from a JSON array of the private PointEntry and
/// MeasurementEntry shapes, with ReadRegisteredPoints mapping each entry through ToData and
/// WriteRegisteredPoints mapping each point through ToEntry. Positions are stored as three-number
/// arrays in X, Y, Z order and offsets as two-number arrays in lateral, height order. A point
/// without a measurement keeps a JSON null there. The Options field is used for both reading and
/// writing.
/// </summary>
public static class RegisteredPointsListJsonIo
{
    /// <summary>
    /// The logger is looked up by the class name string.
    /// </summary>
    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(nameof(RegisteredPointsListJsonIo));

    // an undefined point or a missing track value is NaN
    private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
    {
        WriteIndented = true,
        NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
    };

    /// <summary>
    /// There are three outcomes. A missing file gives an empty array, a document that is the JSON
    /// literal null gives null through the ?. below, and any exception is logged and gives null, so
    /// callers must tell empty apart from null.
    /// </summary>
    public static RegisteredPointData[] ReadRegisteredPoints(string path)
    {
        if (!File.Exists(path))
            return Array.Empty<RegisteredPointData>();

        try
        {
            using var stream = File.OpenRead(path);
            var entries = JsonSerializer.Deserialize<PointEntry[]>(stream, Options);
            // ToArray runs the ToData mapping inside the try. A conversion error, such as an
            // offset array with fewer than two values, is therefore caught here as well, rather
            // than surfacing later when the result is enumerated.
            return entries?.Select(ToData).ToArray();
        }
        catch (Exception ex)
        {
            Logger.Error($"failed to read registered points from {path}", ex);
            return null;
        }
    }

    /// <summary>
    /// Nothing here is caught, so errors go to the caller. The points are mapped before
    /// File.Create, so a mapping error leaves an existing file untouched, but once File.Create has
    /// run the file is truncated and rewritten.
    /// </summary>
    public static void WriteRegisteredPoints(IEnumerable<RegisteredPointData> points, string path)
    {
        var entries = points.Select(ToEntry).ToArray();
        using var stream = File.Create(path);
        JsonSerializer.Serialize(stream, entries, Options);
    }

    private static PointEntry ToEntry(RegisteredPointData p)
    {
        var m = p.Measurement;
        return new PointEntry
        {
            PointNumber = p.PointNumber,
            Code = p.Code,
            Point = Xyz(p.Point),
            CreationTime = p.CreationTime,
            Measurement = m == null ? null : new MeasurementEntry
            {
                TrackName = m.TrackName,
                ReferenceType = m.ReferenceType,
                AttachAnalysis = m.AttachAnalysis,
                IsReferenceFixpoint = m.IsReferenceFixpoint,
                OriginalPoint = Xyz(m.OriginalPoint),
                GlobalStation = m.GlobalStation.Value,
                SignedCant = m.SignedCant,
                Gauge = m.Gauge,
                CenterlineOffsetPerpendicular = Offset(m.CenterlineOffsetPerpendicular),
                CenterlineOffsetVerticalUp = Offset(m.CenterlineOffsetVerticalUp),
                NearOffsetPerpendicular = Offset(m.NearOffsetPerpendicular),
                NearOffsetVerticalUp = Offset(m.NearOffsetVerticalUp),
                HeightOffsetToGradient = m.HeightOffsetToGradient,
                HeightRefRail = m.HeightRefRail,
                LeftRailAtInnerEdge = Xyz(m.LeftRailAtInnerEdge),
                TrackCenter = Xyz(m.TrackCenter),
                RightRailAtInnerEdge = Xyz(m.RightRailAtInnerEdge),
            }
        };
    }

    private static RegisteredPointData ToData(PointEntry e)
    {
        var m = e.Measurement;
        // The entry properties are passed positionally in the constructor's order, so the order of
        // arguments here must match RegisteredMeasurement's parameter list.
        var measurement = m == null ? null : new RegisteredMeasurement(m.TrackName, m.ReferenceType, m.AttachAnalysis, m.IsReferenceFixpoint,
            new Point3D(m.OriginalPoint), new Station(m.GlobalStation), m.SignedCant, m.Gauge,
            Offset(m.CenterlineOffsetPerpendicular), Offset(m.CenterlineOffsetVerticalUp),
            Offset(m.NearOffsetPerpendicular), Offset(m.NearOffsetVerticalUp),
            m.HeightOffsetToGradient, m.HeightRefRail,
            new Point3D(m.LeftRailAtInnerEdge), new Point3D(m.TrackCenter), new Point3D(m.RightRailAtInnerEdge));
        return new RegisteredPointData(e.PointNumber, e.Code, new Point3D(e.Point), measurement, e.CreationTime);
    }

    private static double[] Xyz(Point3D p) => new[] { p.X, p.Y, p.Z };

    /// <summary>
    /// For example, lateral 0.012 and height -0.003 are stored as [0.012, -0.003].
    /// </summary>
    private static double[] Offset(CoordinateOffset o) => new[] { o.Lateral, o.Height };

    /// <summary>
    /// Only indexes 0 and 1 are read, so any further values in the array are ignored.
    /// </summary>
    private static CoordinateOffset Offset(double[] o) => new CoordinateOffset(o[0], o[1]);

    /// <summary>
    /// With no naming policy set, the property names are the JSON keys as written, so renaming a
    /// property changes the file format and old files no longer fill it.
    /// </summary>
    private sealed class PointEntry
    {
        public string PointNumber { get; set; }
        public string Code { get; set; }
        public double[] Point { get; set; }
        public DateTime CreationTime { get; set; }
        public MeasurementEntry Measurement { get; set; }
    }

    private sealed class MeasurementEntry
    {
        public string TrackName { get; set; }
        /// <summary>
        /// Without an enum converter in Options, the enum values are written as numbers, so
        /// reordering MeasurementReferencePoint or Side would change the meaning of stored files.
        /// </summary>
        public MeasurementReferencePoint ReferenceType { get; set; }
        public bool AttachAnalysis { get; set; }
        public bool IsReferenceFixpoint { get; set; }
        public double[] OriginalPoint { get; set; }
        public double GlobalStation { get; set; }
        public double SignedCant { get; set; }
        public double Gauge { get; set; }
        public double[] CenterlineOffsetPerpendicular { get; set; }
        public double[] CenterlineOffsetVerticalUp { get; set; }
        public double[] NearOffsetPerpendicular { get; set; }
        public double[] NearOffsetVerticalUp { get; set; }
        public double HeightOffsetToGradient { get; set; }
        public Side HeightRefRail { get; set; }
        public double[] LeftRailAtInnerEdge { get; set; }
        public double[] TrackCenter { get; set; }
        public double[] RightRailAtInnerEdge { get; set; }
    }
}
