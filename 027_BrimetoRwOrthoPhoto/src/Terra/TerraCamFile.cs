/*
 * Reads camera parameters from a semicolon-separated text file with a header line and a data line
 * of exactly 16 fields each. The public TryParse checks this structure. The private overload then
 * reads position, three angles, focal lengths, principal point offset, three distortion terms and
 * pixel size by fixed field index, and fails on the first number it cannot parse. Values are
 * converted on the way in: pixel size is divided by 1000 and the distortion terms are negated.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.OrthoPhoto.Terra
{
    public class TerraCamFile
    {
        private static readonly NumberFormatInfo Nf = NumberFormatInfo.InvariantInfo;

        public TerraCamFile(
            Vector3D relativeCameraPosition,
            Angle omega,
            Angle phi,
            Angle kappa,
            double focalLength,
            double focalLengthPx,
            double pixelSize,
            Vector2D principalPointOffset,
            double[] radialDistortion
        )
        {
            RelativeCameraPosition = relativeCameraPosition;
            Omega = omega;
            Phi = phi;
            Kappa = kappa;
            FocalLength = focalLength;
            FocalLengthPx = focalLengthPx;
            PixelSize = pixelSize;
            PrincipalPointOffset = principalPointOffset;
            RadialDistortion = radialDistortion;
            // Tangential distortion is always a zeroed pair, because no constructor argument
            // supplies it.
            TangentialDistortion = new double[2];
        }

        public Vector3D RelativeCameraPosition { get; }
        public Angle Omega { get; }
        public Angle Phi { get; }
        public Angle Kappa { get; }
        public double FocalLength { get; }
        public double FocalLengthPx { get; }
        public double PixelSize { get; }
        public Vector2D PrincipalPointOffset { get; }
        public double[] RadialDistortion { get; }
        public double[] TangentialDistortion { get; }

        public static bool TryParse(
            string filename, 
            [NotNullWhen(true)] out TerraCamFile? cameraParameters
        )
        {
            // A missing file makes StreamReader throw instead of this method returning false.
            using var sr = new StreamReader(filename);
            string? line = sr.ReadLine();
            // The first line only has to have 16 fields; its contents are not used.
            if (line == null || line.Split(';').Length != 16)
            {
                cameraParameters = null;
                return false;                
            }
            
            line = sr.ReadLine();
            // Only the second line is parsed, and any lines after it are ignored.
            if (line == null || line.Split(';') is not { Length: 16 } split)
            {
                cameraParameters = null;
                return false;
            }

            return TryParse(split, out cameraParameters);
        }

        private static bool TryParse(
            string[] split, 
            [NotNullWhen(true)] out TerraCamFile? cameraParameters
        )
        {
            // Field layout by index: 1–3 position, 4–6 angles in degrees, 7 focal length, 8 focal
            // length in pixels, 9–10 principal point offset, 11–13 distortion, 15 pixel size.
            // Fields 0 and 14 are not read.
            cameraParameters = null;

            // Parse relative camera position
            if (!TryParseRelativePosition(split, out var cameraPosition))
                return false;

            // Parse orientation
            if (!TryParseOrientation(split, out var omega, out var phi, out var kappa))
                return false;

            // Parse focal length
            if (!double.TryParse(split[7], NumberStyles.Float, Nf, out var focalLength) ||
                !double.TryParse(split[8], NumberStyles.Float, Nf, out var focalLengthPx))
                return false;

            // Parse principal point offsets
            if (!TryParsePrincipalPointOffset(split, out var principalPointOffset))
                return false;

            // Parse distortion parameters
            if (!double.TryParse(split[11], NumberStyles.Float, Nf, out var dk0) ||
                !double.TryParse(split[12], NumberStyles.Float, Nf, out var dk1) ||
                !double.TryParse(split[13], NumberStyles.Float, Nf, out var dk2))
                return false;

            // Parse pixel size
            if (!double.TryParse(split[15], NumberStyles.Float, Nf, out var pixelSize))
                return false;

            // Create TerraCamFile instance
            cameraParameters = new TerraCamFile(
                cameraPosition, omega, phi, kappa, focalLength, focalLengthPx,
                pixelSize / 1000.0, principalPointOffset, [-dk0, -dk1, -dk2]
            );
            return true;
        }

        private static bool TryParseRelativePosition(
            string[] split, 
            out Vector3D vec
        )
        {
            // NumberStyles.Float with invariant culture accepts a leading sign, a '.' decimal
            // point and exponents, but no thousands separators.
            if (!double.TryParse(split[1], NumberStyles.Float, Nf, out var x) ||
                !double.TryParse(split[2], NumberStyles.Float, Nf, out var y) ||
                !double.TryParse(split[3], NumberStyles.Float, Nf, out var z))
            {
                // On failure the out value is set to Undefined rather than to a partly parsed
                // vector.
                vec = Vector3D.Undefined;
                return false;
            }

            vec = new Vector3D(x, y, z);
            return true;
        }

        private static bool TryParsePrincipalPointOffset(
            string[] split, 
            out Vector2D principalPointOffset
        )
        {
            if (!double.TryParse(split[9], NumberStyles.Float, Nf, out var ppoX) ||
                !double.TryParse(split[10], NumberStyles.Float, Nf, out var ppoY))
            {
                principalPointOffset = Vector2D.Undefined;
                return false;
            }

            principalPointOffset = new Vector2D(ppoX, ppoY);
            return true;
        }

        private static bool TryParseOrientation(
            string[] split, 
            out Angle omega, 
            out Angle phi, 
            out Angle kappa
        )
        {
            if (!double.TryParse(split[4], NumberStyles.Float, Nf, out var matrix00) ||
                !double.TryParse(split[5], NumberStyles.Float, Nf, out var matrix10) ||
                !double.TryParse(split[6], NumberStyles.Float, Nf, out var matrix20))
            {
                omega = Angle.Undefined;
                phi = Angle.Undefined;
                kappa = Angle.Undefined;
                return false;
            }

            // The three values are taken as angles in degrees as they stand, so 90 becomes a right
            // angle.
            omega = Angle.FromDeg(matrix00);
            phi = Angle.FromDeg(matrix10);
            kappa = Angle.FromDeg(matrix20);

            return true;
        }
    }
}
