/*
 * Holds a camera's intrinsic parameters and reads them from a text file made of a [GENERAL]
 * section (model, serial) and a [PARAMETERS] section of key=value lines. Keys are never checked.
 * Values are taken strictly by line position, so the file must list them in exactly the order read
 * below.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.OrthoPhoto.Riegl;

/// <summary>
/// A null model or serial becomes an empty string.
/// </summary>
public class RieglCamFile(Vector2D focalLength, Point2D principalCenter,
    double[] radialDistortions, double[] tangentialDistortions,
    string? model = null, string? serial = null) {

    public Vector2D FocalLength { get; } = focalLength;
    public Point2D PrincipalCenter { get; } = principalCenter;
    public double[] RadialDistortions { get; } = radialDistortions;
    public double[] TangentialDistortions { get; } = tangentialDistortions;
    public string Model { get; } = model ?? string.Empty;
    public string Serial { get; } = serial ?? string.Empty;

    public static bool TryParseRieglCamFile(
        string filename,
        [NotNullWhen(true)] out RieglCamFile? parameters) {
        parameters = null;

        using var reader = new StreamReader(filename);

        // The header must match exactly, with no surrounding whitespace.
        var header = reader.ReadLine();
        if (header is null || header != "[GENERAL]") {
            return false;
        }

        if (!TryParseLine(reader, out string? model) ||
            !TryParseLine(reader, out string? serial))
            return false;

        // One line between the sections is skipped, whatever it holds.
        reader.ReadLine();

        header = reader.ReadLine();

        if (header != "[PARAMETERS]") {
            return false;
        }

        // The expected order is focal X, focal Y, four radial terms, principal X, principal Y, and
        // two tangential terms. Any missing or unparsable value returns false with parameters left
        // null.
        if (!TryParseLine(reader, out double focalLengthX) ||
            !TryParseLine(reader, out double focalLengthY))
            return false;

        var focalLength = new Vector2D(focalLengthX, focalLengthY);

        if (!TryParseLine(reader, out double radialDist0) ||
            !TryParseLine(reader, out double radialDist1) ||
            !TryParseLine(reader, out double radialDist2) ||
            !TryParseLine(reader, out double radialDist3))
            return false;

        var radialDist = new double[] { radialDist0, radialDist1, radialDist2, radialDist3 };

        if (!TryParseLine(reader, out double principalShiftX) ||
            !TryParseLine(reader, out double principalShiftY))
            return false;

        var principalShift = new Point2D(principalShiftX, principalShiftY);

        if (!TryParseLine(reader, out double tangDist0) ||
            !TryParseLine(reader, out double tangDist1))
            return false;

        var tangDist = new double[] { tangDist0, tangDist1 };

        parameters = new(focalLength, principalShift,
            radialDist, tangDist, model, serial);

        return true;
    }

    /// <summary>
    /// Takes the text between the first and second '=': "fx=1234.5" yields "1234.5". End of stream,
    /// an empty line or a line without '=' fails.
    /// </summary>
    private static bool TryParseLine(StreamReader reader, [NotNullWhen(true)] out string? argument) {
        argument = null;

        if (reader.EndOfStream) {
            return false;
        }

        var line = reader.ReadLine();
        if (string.IsNullOrEmpty(line)) {
            return false;
        }

        var arguments = line.Split('=');
        if (arguments.Length < 2) {
            return false;
        }

        argument = arguments[1];
        return true;
    }

    /// <summary>
    /// NumberStyles.Any also accepts group separators, so "1,234" reads as 1234. argument is NaN on
    /// failure.
    /// </summary>
    private static bool TryParseLine(StreamReader reader, out double argument) {
        argument = double.NaN;

        if (!TryParseLine(reader, out string? arg)) {
            return false;
        }

        if (!double.TryParse(arg, NumberStyles.Any, CultureInfo.InvariantCulture, out argument)) {
            return false;
        }

        return true;
    }
}
