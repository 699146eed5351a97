// Stand-in for the external track filter Datafilter.exe (written from its caller,
// 010 ExportTrackCommand.WriteD1D2). Command line:
//   --datafile <binary .track> --resultfile <csv> --decimalseparator <s> --pointseparator <s>
// It samples the track every 0.25 along its internal stations and writes, per sample, the station,
// the track centre and the lateral and vertical deviations in the wavelength bands D1 (3 to 25) and
// D2 (25 to 70), each band taken as the difference of two centred moving averages of the centre
// line. Exit code 0 on success, 1 with a message on standard error otherwise.
using System.Globalization;
using System.Text;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;

const double step = 0.25;

var options = new Dictionary<string, string>();
for (int i = 0; i + 1 < args.Length; i += 2)
{
    options[args[i].TrimStart('-').ToLowerInvariant()] = args[i + 1];
}

if (!options.TryGetValue("datafile", out var dataFile) || !options.TryGetValue("resultfile", out var resultFile))
{
    Console.Error.WriteLine("usage: Datafilter --datafile <track> --resultfile <csv> [--decimalseparator <s>] [--pointseparator <s>]");
    return 1;
}

var number = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
number.NumberDecimalSeparator = options.TryGetValue("decimalseparator", out var ds) && ds.Length > 0 ? ds : ".";
var separator = options.TryGetValue("pointseparator", out var ps) && ps.Length > 0 ? ps : ";";

try
{
    BSplineTrack track;
    using (var stream = File.OpenRead(dataFile))
    {
        track = BSplineTrack.FromStream(stream);
    }

    var samples = new List<ITrackInfo>();
    for (double station = track.InternalBeginStation; station <= track.InternalEndStation; station += step)
    {
        if (track.TryEvaluateAtInternalStation(station, out var info))
        {
            samples.Add(info);
        }
    }

    var centres = samples.Select(s => s.TrackCenter).ToArray();
    var mean3 = MovingAverage(centres, 3);
    var mean25 = MovingAverage(centres, 25);
    var mean70 = MovingAverage(centres, 70);

    var text = new StringBuilder();
    text.AppendLine(string.Join(separator, "Station", "X", "Y", "Z", "D1Lateral", "D1Vertical", "D2Lateral", "D2Vertical"));
    for (int i = 0; i < samples.Count; i++)
    {
        var s = samples[i];
        var d1 = mean3[i] - mean25[i];
        var d2 = mean25[i] - mean70[i];
        text.AppendLine(string.Join(separator,
            F(s.InternalStation), F(s.TrackCenter.X), F(s.TrackCenter.Y), F(s.TrackCenter.Z),
            F(d1.DotProduct(s.DirectionRight)), F(d1.DotProduct(s.DirectionUpwards)),
            F(d2.DotProduct(s.DirectionRight)), F(d2.DotProduct(s.DirectionUpwards))));
    }

    File.WriteAllText(resultFile, text.ToString());
    return 0;
}
catch (Exception e)
{
    Console.Error.WriteLine(e.Message);
    return 1;
}

string F(double value) => value.ToString("0.0000", number);

// Centred moving average over a window of the given length; near the ends of the track the window
// shrinks on both sides so it stays centred.
static Vector3D[] MovingAverage(Point3D[] points, double length)
{
    int half = (int)Math.Round(length / step / 2);
    var result = new Vector3D[points.Length];
    for (int i = 0; i < points.Length; i++)
    {
        int reach = Math.Min(half, Math.Min(i, points.Length - 1 - i));
        int from = i - reach, to = i + reach;
        double x = 0, y = 0, z = 0;
        for (int j = from; j <= to; j++)
        {
            x += points[j].X; y += points[j].Y; z += points[j].Z;
        }
        int n = to - from + 1;
        result[i] = new Vector3D(x / n, y / n, z / n);
    }
    return result;
}
