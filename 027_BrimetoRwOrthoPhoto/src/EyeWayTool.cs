/*
 * Runs an external rectification program once per call to turn one camera image into an orthophoto
 * on a given target plane. Project checks that the input image exists and writes calibration,
 * camera pose, target plane and output extent into a command line through the AppendArgument
 * overloads. It then starts the process and blocks until it exits. Every value is written as a
 * quoted, semicolon-separated list in invariant culture, so the decimal point never changes with
 * the machine's locale. A nonzero exit code becomes an exception that carries the program's
 * output.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.OrthoPhoto
{
    public static class EyeWayTool
    {
        /// <summary>
        /// The rectification program that is started; a setting, so that it can be pointed at
        /// another installation.
        /// </summary>
        public static string Exe { get; set; } = @"EyeWay\eyeway_standalone.exe";

        /// <summary>
        /// Optional sink that receives the full command line before each run; when it is null,
        /// nothing is logged.
        /// </summary>
        public static Action<string>? LoggingAction { private get; set; }

        public static void Project(
            ImageMetadata data,
            OrthoPhotoTargetPlane target,
            OrthoPhotoDimensions outputDimensions,
            string outputFile
        )
        {
            // Only the input is checked for existence; the output path is just resolved to an
            // absolute name.
            var imageFile = new FileInfo(data.ImageFile);
            var outFile = new FileInfo(outputFile);
            if (!imageFile.Exists)
                throw new FileNotFoundException(imageFile.FullName);

            var args = new StringBuilder(1024);
            AppendFileArgument(args, " -i ", imageFile);
            AppendFileArgument(args, " -o ", outFile);
            AppendArgument(args, " -cf ", data.FocalLengthPx);
            AppendArgument(args, " -cc ", data.PrincipalPoint);
            AppendArgument(args, " -ck ", data.RadialDistortion);
            AppendArgument(args, " -cp ", data.TangentialDistortion);
            AppendArgument(args, " -ip ", data.CameraPosition);
            // Camera orientation is sent as the forward vector followed by the negated up vector,
            // six numbers in one quoted value.
            AppendArgument(args, " -idu ", data.CameraDirectionForward, -data.CameraDirectionUp);
            AppendArgument(args, " -tp ", target.Position);
            // The target plane's pair is the reverse of the camera's: forward is negated and
            // upwards is passed unchanged.
            AppendArgument(args, " -tdu ", -target.DirectionForward, target.DirectionUpwards);
            // Writes the extent as left;right;bottom;top, separate from the pixel size passed
            // next.
            AppendArgument(args, " -r ", outputDimensions);
            AppendArgument(args, " -ps ", outputDimensions.PixelSize);


            var info = new ProcessStartInfo(Exe)
            {
                Arguments = args.ToString(),
                RedirectStandardError = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true
            };

            // Puts each option on its own line so the log is readable; the arguments actually
            // passed are unchanged.
            LoggingAction?.Invoke(Exe + info.Arguments.Replace(" -", "\r\n -"));

            // Process.Start can return null instead of a process, and that case is turned into an
            // exception here.
            using var p = Process.Start(info)
                ?? throw new ApplicationException("failed to start rectification");

            var stdErrTask = p.StandardError.ReadToEndAsync();
            var stdOut = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            // Exit code zero is the only success signal; the output file is not checked
            // afterwards.
            if (p.ExitCode == 0)
                return;

            // Output and error text are drained while the tool runs and joined into the exception
            // message on failure.
            var stdErr = stdErrTask.Result;
            throw new ApplicationException(stdOut + stdErr);
        }

        private static void AppendFileArgument(
            StringBuilder sb,
            string prefix,
            FileInfo file
        )
        {
            // Quotes wrap the full path so that spaces survive. A path containing a quote would
            // break this, which is why ImageMetadata rejects such paths when it is built.
            sb.Append(prefix);
            sb.Append('"');
            sb.Append(file.FullName);
            sb.Append('"');
        }

        private static readonly NumberFormatInfo Nf = NumberFormatInfo.InvariantInfo;

        private static void AppendArgument(StringBuilder sb, string prefix, double arg)
        {
            sb.Append(prefix);
            sb.Append('"');
            // The "R" format gives a round-trip form, so the tool reads back exactly the same
            // double.
            sb.Append(arg.ToString("R", Nf));
            sb.Append('"');
        }

        private static void AppendArgument(StringBuilder sb, string prefix, Point2D p)
        {
            sb.Append(prefix);
            sb.Append('"');
            sb.Append(p.X.ToString("R", Nf));
            sb.Append(';');
            sb.Append(p.Y.ToString("R", Nf));
            sb.Append('"');
        }

        private static void AppendArgument(StringBuilder sb, string prefix, Point3D p)
        {
            sb.Append(prefix);
            sb.Append('"');
            sb.Append(p.X.ToString("R", Nf));
            sb.Append(';');
            sb.Append(p.Y.ToString("R", Nf));
            sb.Append(';');
            sb.Append(p.Z.ToString("R", Nf));
            sb.Append('"');
        }

        private static void AppendArgument(StringBuilder sb, string prefix, Vector2D v)
        {
            sb.Append(prefix);
            sb.Append('"');
            sb.Append(v.X.ToString("R", Nf));
            sb.Append(';');
            sb.Append(v.Y.ToString("R", Nf));
            sb.Append('"');
        }

        private static void AppendArgument(
            StringBuilder sb,
            string prefix,
            Vector3D v,
            Vector3D q
        )
        {
            sb.Append(prefix);
            sb.Append('"');
            sb.Append(v.X.ToString("R", Nf));
            sb.Append(';');
            sb.Append(v.Y.ToString("R", Nf));
            sb.Append(';');
            sb.Append(v.Z.ToString("R", Nf));
            sb.Append(';');
            sb.Append(q.X.ToString("R", Nf));
            sb.Append(';');
            sb.Append(q.Y.ToString("R", Nf));
            sb.Append(';');
            sb.Append(q.Z.ToString("R", Nf));
            sb.Append('"');
        }

        private static void AppendArgument(
            StringBuilder sb,
            string prefix,
            OrthoPhotoDimensions dim
        )
        {
            sb.Append(prefix);
            sb.Append('"');
            sb.Append(dim.Left.ToString("R", Nf));
            sb.Append(';');
            sb.Append(dim.Right.ToString("R", Nf));
            sb.Append(';');
            sb.Append(dim.Bottom.ToString("R", Nf));
            sb.Append(';');
            sb.Append(dim.Top.ToString("R", Nf));
            sb.Append('"');
        }
        private static void AppendArgument(
            StringBuilder sb,
            string prefix,
            double[] array
        )
        {
            // An empty array would produce an option with no value, so it is refused and the
            // message names the option. ImageMetadata always supplies at least one radial and two
            // tangential values.
            if (array.Length == 0)
                throw new ArgumentException("empty array for " + prefix);

            sb.Append(prefix);
            sb.Append('"');
            // Unlike the other overloads, this one uses the default number format instead of "R".
            sb.Append(array[0].ToString(Nf));
            for (int i = 1; i < array.Length; ++i)
            {
                sb.Append(';');
                sb.Append(array[i].ToString(Nf));
            }
            sb.Append('"');
        }
    }
}
