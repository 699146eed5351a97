/*
 * Turns each comma-separated row of a camera run log into an ImageMetadata record for one image.
 * ParseFields reads the position and the three angles in degrees, and opens the matching JPEG to
 * get its pixel dimensions. It then combines these with the fixed intrinsics and mounting angles
 * from the TerraCamFile. CalculateCoordinateSystem builds the camera axes from the per-image
 * rotation and the calibration rotation. Static settings steer that step, and they are shared by
 * every parser instance, so set them before parsing starts.
 */
using System.Drawing;
using System.Globalization;
using System.Runtime.Versioning;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.IO.CsvFiles;

namespace Brimeto.Rw.OrthoPhoto.Terra;

/// <summary>
/// Marked Windows-only because image dimensions are read through System.Drawing.Image.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class TerraRunFileParser : CsvStreamReader<ImageMetadata> {
    /// <summary>
    /// Source of focal length, pixel size, distortion, principal point offset and the calibration
    /// angles; never null after construction.
    /// </summary>
    private readonly TerraCamFile _cam;
    /// <summary>
    /// Folder joined with each row's image name; a wrong folder only shows up later, as a
    /// FileNotFoundException while a row is parsed.
    /// </summary>
    private readonly string _imagesDir;

    public TerraRunFileParser(Stream stream, string imagesDir, TerraCamFile cam)
        : base(stream) {
        _imagesDir = imagesDir;
        _cam = cam ?? throw new ArgumentNullException(nameof(cam));
        base.FieldSeparator = ',';
    }

    public TerraRunFileParser(string filename, string imagesDir, TerraCamFile cam)
        : base(filename) {
        _imagesDir = imagesDir;
        _cam = cam ?? throw new ArgumentNullException(nameof(cam));
        base.FieldSeparator = ',';
    }

    /// <summary>
    /// Columns read are 0 (image name without extension), 1/3/5 (position) and 7/9/11 (omega, phi,
    /// kappa in degrees); the columns in between are not used. A row with fewer than 15 fields
    /// throws with the whole row as message, while an unparsable number only makes this row return
    /// null.
    /// </summary>
    protected override ImageMetadata? ParseFields(IList<string> fields) {
        if (fields.Count < 15) {
            throw new InvalidDataException(string.Join(base.FieldSeparator, fields));
        }

        if (!TryParsePosition(fields[1], fields[3], fields[5], out var camPosition)) {
            return null;
        }

        if (!TryParseOrientation(fields[7], fields[9], fields[11], out var omega, out var phi, out var kappa)) {
            return null;
        }

        // ".jpg" is appended here, so column 0 must hold the bare name.
        string imgFilename = Path.Combine(_imagesDir, fields[0] + ".jpg");
        var imgDimensions = ValidateFilenameAndGetImageSize(imgFilename);

        var (camDirRight, camDirUp, camDirForward) = CalculateCoordinateSystem(omega, phi, kappa);

        // The principal point is the image centre shifted by the calibration offset: a 4000x3000
        // image with offset (12, -8) gives (2012, 1492) px.
        var ppOffsetMounting = _cam.PrincipalPointOffset;
        var ppMounting = new Point2D(
            x: imgDimensions.Width / 2d + ppOffsetMounting.X,
            y: imgDimensions.Height / 2d + ppOffsetMounting.Y);

        // The calibration holds one focal length, so X and Y get the same value.
        var focLenMounting = new Vector2D(_cam.FocalLength, _cam.FocalLength);
        return new ImageMetadata(
            imageFile: imgFilename,
            imgDimensions: imgDimensions,
            principalPoint: ppMounting,
            pixelSize: _cam.PixelSize,
            focalLength: focLenMounting,
            radialDistortion: _cam.RadialDistortion,
            tangentialDistortion: _cam.TangentialDistortion,
            cameraPosition: camPosition,
            cameraDirectionForward: camDirForward,
            cameraDirectionUp: camDirUp,
            isAutomaticImageDuringMovement: false,
            isPanorama: false);
    }

    /// <summary>
    /// Succeeds only if all three coordinates parse; otherwise pos is Point3D.Undefined.
    /// </summary>
    private static bool TryParsePosition(
        string sx, string sy, string sz, out Point3D pos) {

        if (double.TryParse(sx, NumberStyles.Float, Nf, out var x) &&
            double.TryParse(sy, NumberStyles.Float, Nf, out var y) &&
            double.TryParse(sz, NumberStyles.Float, Nf, out var z)) {
            pos = new Point3D(x, y, z);
            return true;
        }

        pos = Point3D.Undefined;
        return false;
    }

    private static bool TryParseOrientation(
        string sOmega, string sPhi, string sKappa,
        out Angle omega, out Angle phi, out Angle kappa) {

        if (double.TryParse(sOmega, NumberStyles.Float, Nf, out var o) &&
            double.TryParse(sPhi, NumberStyles.Float, Nf, out var p) &&
            double.TryParse(sKappa, NumberStyles.Float, Nf, out var k)) {
            omega = Angle.FromDeg(o);
            phi = Angle.FromDeg(p);
            kappa = Angle.FromDeg(k);
            return true;
        }

        omega = Angle.Undefined;
        phi = Angle.Undefined;
        kappa = Angle.Undefined;
        return false;
    }

    /// <summary>
    /// Throws FileNotFoundException for a missing image; image data validation is switched off and
    /// only Width and Height are taken.
    /// </summary>
    private static Size ValidateFilenameAndGetImageSize(string filename) {
        if (!File.Exists(filename)) {
            throw new FileNotFoundException(filename);
        }

        using var fileStream = File.OpenRead(filename);
        using var image = Image.FromStream(fileStream, false, false);
        return new Size(image.Width, image.Height);
    }

    /// <summary>
    /// Returns (right, up, forward) from rows 1, 2 and 3 of the final rotation. AngleOrder chooses
    /// which input angle takes each slot, for both the measured and the calibration angles: with
    /// {2, 0, 1}, the parsed kappa is used as omega, omega as phi and phi as kappa.
    /// </summary>
    internal (Vector3D, Vector3D, Vector3D) CalculateCoordinateSystem(
        Angle omega, Angle phi, Angle kappa) {

        var rotations = new[] { omega, phi, kappa };
        var rotationsCal = new[] { _cam.Omega, _cam.Phi, _cam.Kappa };

        var omegaCorr = rotations[AngleOrder[0]].Rad;
        var phiCorr = rotations[AngleOrder[1]].Rad;
        var kappaCorr = rotations[AngleOrder[2]].Rad;

        var omegaCal = rotationsCal[AngleOrder[0]].Rad;
        var phiCal = rotationsCal[AngleOrder[1]].Rad;
        var kappaCal = rotationsCal[AngleOrder[2]].Rad;

        // The calibration rotation uses the same order, convention and extrinsic/intrinsic choice
        // as the per-image rotation.
        var R_Cw = RotateExtrinsic
            ? Matrix3D.RotateExtrinsic3D(Convention, omegaCal, phiCal, kappaCal)
            : Matrix3D.RotateIntrinsic3D(Convention, omegaCal, phiCal, kappaCal);

        var r_wi = RotateExtrinsic
            ? Matrix3D.RotateExtrinsic3D(Convention, omegaCorr, phiCorr, kappaCorr)
            : Matrix3D.RotateIntrinsic3D(Convention, omegaCorr, phiCorr, kappaCorr);

        // Matrix products do not commute, so true and false give different axes: true applies the
        // calibration on the left, false on the right.
        if (ApplyCalibLeft is true) {
            r_wi = R_Cw * r_wi;
            var dir77x = +r_wi.Row(3);
            var dir77z = +r_wi.Row(2);
            return (+r_wi.Row(1), dir77z, dir77x);
        }
        else if (ApplyCalibLeft is false) {
            r_wi *= R_Cw;
            var dir77x = +r_wi.Row(3);
            var dir77z = +r_wi.Row(2);
            return (+r_wi.Row(1), dir77z, dir77x);
        }
        else {
            // When ApplyCalibLeft is null, the calibration angles are ignored and the forward axis
            // is the negated third row.
            var dir77x = -r_wi.Row(3);
            var dire77z = +r_wi.Row(2);
            return (+r_wi.Row(1), dire77z, dir77x);
        }
    }

    /// <summary>
    /// Invariant culture makes '.' the decimal mark whatever the machine's culture is.
    /// </summary>
    private static readonly NumberFormatInfo Nf = NumberFormatInfo.InvariantInfo;

    /// <summary>
    /// Index order of the varying angles.
    /// 0 (Omega), 1 (Phi), 2 (Kappa)
    /// </summary>
    public static int[] AngleOrder { get; set; } = new[] { 0, 1, 2 };

    /// <summary>
    /// These static properties are global to all TerraRunFileParser instances and are read on every
    /// row.
    /// </summary>
    public static RotationConvention Convention { get; set; } = default;
    public static bool RotateExtrinsic { get; set; } = true;
    public static bool? ApplyCalibLeft { get; set; } = null;
}
