/*
 * Writes ImageMetadata records as semicolon-separated text with a header line, and reads them
 * back. Write emits the header, then one line per record through WriteToStream, whose column order
 * must match the indexes in TryReadFromStream. Read skips the header and yields records lazily
 * until a line fails to parse or the stream ends. Doubles are written round-trip. Distortion
 * arrays share one column, with their elements joined by '|'.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.OrthoPhoto.IO;

public static class ImageMetadataSerializer {
    /// <summary>
    /// Separator sits between columns, and SeparatorAlt between elements of an array column.
    /// </summary>
    private const char Separator = ';';
    private const char SeparatorAlt = '|';

    /// <summary>
    /// Its 21 entries also set the read rules: at least 19 fields are required, and the two flags
    /// are read only when all 21 are present.
    /// </summary>
    private static readonly string[] Header = [
        "#ImageFile",
        "Width[px]",
        "Height[px]",
        "PrincipalPointX[px]",
        "PrincipalPointY[px]",
        "PixelSize[m]",
        "FocalLengthX[m]",
        "FocalLengthY[m]",
        "RadialDistortion",
        "TangentialDistortion",
        "CamPosX[m]",
        "CamPosY[m]",
        "CamPosZ[m]",
        "CamFwdX[m]",
        "CamFwdY[m]",
        "CamFwdZ[m]",
        "CamUpX[m]",
        "CamUpY[m]",
        "CamUpZ[m]",
        "IsAutomatic",
        "IsPanorama"
    ];

    /// <summary>
    /// The writer is neither flushed nor disposed here; the caller owns it.
    /// </summary>
    public static void Write(IEnumerable<ImageMetadata> items, StreamWriter w) {
        w.WriteLine(string.Join(Separator, Header));

        foreach (var m in items) {
            WriteToStream(w, m);
        }
    }

    /// <summary>
    /// The header line is consumed but not checked. A blank first line yields nothing, and reading
    /// stops at the first malformed line, so any lines after it are dropped.
    /// </summary>
    public static IEnumerable<ImageMetadata> Read(StreamReader r, string projectWorkingDir) {
        // Read header
        if (string.IsNullOrWhiteSpace(r.ReadLine())) {
            yield break;
        }

        while (TryReadFromStream(r, projectWorkingDir, out var m)) {
            yield return m;
        }
    }

    internal static void WriteToStream(StreamWriter w, ImageMetadata m) {
        w.Write('"');
        w.Write(m.ImageFile);
        w.Write('"');

        WriteToStream(w, m.ImageDimensions.Width);
        WriteToStream(w, m.ImageDimensions.Height);
        WriteToStream(w, m.PrincipalPoint.X);
        WriteToStream(w, m.PrincipalPoint.Y);

        WriteToStream(w, m.PixelSize);
        WriteToStream(w, m.FocalLength.X);
        WriteToStream(w, m.FocalLength.Y);
        WriteToStream(w, m.RadialDistortion);
        WriteToStream(w, m.TangentialDistortion);

        WriteToStream(w, m.CameraPosition);
        WriteToStream(w, m.CameraDirectionForward);
        WriteToStream(w, m.CameraDirectionUp);

        // Flags are written as 1 or 0.
        WriteToStream(w, m.IsAutomaticImageDuringMovement ? 1 : 0);
        WriteToStream(w, m.IsPanorama ? 1 : 0);

        w.WriteLine();
    }

    private static void WriteToStream(StreamWriter w, int value) {
        w.Write(Separator);
        w.Write(value.ToString(NumberFormatInfo.InvariantInfo));
    }

    private static void WriteToStream(StreamWriter w, double value) {
        w.Write(Separator);
        // "R" format lets the value parse back to the same double.
        w.Write(value.ToString("R", NumberFormatInfo.InvariantInfo)); // Round trip
    }

    /// <summary>
    /// For example, [0.1, -0.02] is written as ";0.1|-0.02".
    /// </summary>
    private static void WriteToStream(StreamWriter w, double[] values) {
        w.Write(Separator);

        for (int i = 0; i < values.Length; i++) {
            if (i > 0) {
                w.Write(SeparatorAlt);
            }

            w.Write(values[i].ToString("R", NumberFormatInfo.InvariantInfo)); // Round trip
        }
    }

    private static void WriteToStream(StreamWriter w, Point3D point) {
        WriteToStream(w, point.X);
        WriteToStream(w, point.Y);
        WriteToStream(w, point.Z);
    }

    private static void WriteToStream(StreamWriter w, Vector3D vector) {
        WriteToStream(w, vector.X);
        WriteToStream(w, vector.Y);
        WriteToStream(w, vector.Z);
    }

    /// <summary>
    /// Consumes exactly one line per call and returns false at end of stream or on the first field
    /// that fails to parse.
    /// </summary>
    internal static bool TryReadFromStream(StreamReader r, string projectWorkingDir, [NotNullWhen(true)] out ImageMetadata? item) {
        var nf = NumberFormatInfo.InvariantInfo;
        item = null;

        var line = r.ReadLine();
        if (line is null) {
            return false;
        }

        var fields = line.Split(Separator);
        // Rows with 19 or 20 fields are accepted; their flags default to false.
        if (fields.Length < Header.Length - 2) {
            return false;
        }

        // 0
        var img = fields[0].Trim('"');
        // Quotes are removed, and relative paths are resolved against the project working
        // directory.
        if (!Path.IsPathFullyQualified(img)) {
            img = Path.Combine(projectWorkingDir, img);
        }

        // 1,2
        if (!int.TryParse(fields[1], out var width) ||
            !int.TryParse(fields[2], out var height)) {
            return false;
        }

        var imgDim = new Size(width, height);

        // 3,4,5
        if (!double.TryParse(fields[3], NumberStyles.Float, nf, out var ptx) ||
            !double.TryParse(fields[4], NumberStyles.Float, nf, out var pty) ||
            !double.TryParse(fields[5], NumberStyles.Float, nf, out var px)) {
            return false;
        }

        var principalPoint = new Point2D(ptx, pty);

        // 6,7
        if (!double.TryParse(fields[6], NumberStyles.Float, nf, out var fLenX) ||
            !double.TryParse(fields[7], NumberStyles.Float, nf, out var fLenY)) {
            return false;
        }

        var focalLength = new Vector2D(fLenX, fLenY);

        // 8,9
        if (!TryReadVariableLengthArray(fields[8], out var radialDistortion) ||
            !TryReadVariableLengthArray(fields[9], out var tangentialDistortion)) {
            return false;
        }

        // 10,11,12
        if (!double.TryParse(fields[10], NumberStyles.Float, nf, out var camPosX) ||
            !double.TryParse(fields[11], NumberStyles.Float, nf, out var camPosY) ||
            !double.TryParse(fields[12], NumberStyles.Float, nf, out var camPosZ)) {
            return false;
        }

        var cameraPosition = new Point3D(camPosX, camPosY, camPosZ);

        // 13,14,15
        if (!double.TryParse(fields[13], NumberStyles.Float, nf, out var dirFwdX) ||
            !double.TryParse(fields[14], NumberStyles.Float, nf, out var dirFwdY) ||
            !double.TryParse(fields[15], NumberStyles.Float, nf, out var dirFwdZ)) {
            return false;
        }

        var cameraDirectionForward = new Vector3D(dirFwdX, dirFwdY, dirFwdZ);

        // 16,17,18
        if (!double.TryParse(fields[16], NumberStyles.Float, nf, out var dirUpX) ||
            !double.TryParse(fields[17], NumberStyles.Float, nf, out var dirUpY) ||
            !double.TryParse(fields[18], NumberStyles.Float, nf, out var dirUpZ)) {
            return false;
        }

        var cameraDirectionUp = new Vector3D(dirUpX, dirUpY, dirUpZ);

        // IsAutomatic & IsPanorama
        bool isAutomaticImageDuringMovement = false;
        bool isPanorama = false;
        if (fields.Length >= Header.Length) {
            // Any positive integer means true; a missing or unparsable value means false.
            isAutomaticImageDuringMovement = int.TryParse(fields[19], out int ia) && ia > 0;
            isPanorama = int.TryParse(fields[20], out ia) && ia > 0;
        }

        item = new ImageMetadata(img, imgDim, principalPoint, px,
            focalLength,
            radialDistortion, tangentialDistortion,
            cameraPosition, cameraDirectionForward, cameraDirectionUp,
            isAutomaticImageDuringMovement, isPanorama);

        return true;
    }

    /// <summary>
    /// Every element must parse, so one bad element rejects the whole row.
    /// </summary>
    private static bool TryReadVariableLengthArray(string str, out double[] arr) {
        if (str.Length == 0) {
            arr = [];
            return true;
        }

        var strs = str.Split(SeparatorAlt);

        arr = new double[strs.Length];
        for (int i = 0; i < strs.Length; i++) {
            if (!double.TryParse(strs[i], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out arr[i])) {
                return false;
            }
        }

        return true;
    }
}
