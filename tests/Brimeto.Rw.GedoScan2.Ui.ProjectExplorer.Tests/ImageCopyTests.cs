/*
 * Puts a shell script in the folder where CopyImagesTask looks for the stitcher; the script writes
 * 5000 warning lines to stderr. The test then runs the task on a worker thread through reflection.
 * It passes if the task ends within 60 seconds and fails with an InvalidDataException whose
 * message holds the last warning line.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Tracks;
using Brimeto.Rw.OrthoPhoto;
using Brimeto.Rw.Wpf.Core.Windows.Progress;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Tests;

/// <summary>
/// Image copy with panorama stitching (CopyImagesTask): the stitcher is started from the
/// "Insta360 Stitcher" folder beside the program, here a shell script in the test's folder.
/// </summary>
public class ImageCopyTests
{
    [Fact]
    public void StitcherWritingManyWarningsFailsTheRunInsteadOfHangingIt()
    {
        var stitcherDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Insta360 Stitcher");
        Directory.CreateDirectory(stitcherDir);
        // The file has the name the task starts, but its content is a shell script.
        var stitcher = Path.Combine(stitcherDir, "Insta360Stitcher.exe");
        // 5000 warning lines, about 150 kB: more than a pipe holds before its reader takes them.
        File.WriteAllText(stitcher,
            "#!/bin/sh\ni=0\nwhile [ $i -lt 5000 ]; do echo \"warning: seam $i could not be blended\" >&2; i=$((i+1)); done\n");
        // File.SetUnixFileMode is not supported on Windows, so this test needs a Unix host.
        File.SetUnixFileMode(stitcher, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        try
        {
            var source = Path.Combine(Directory.CreateTempSubdirectory("images").FullName, "pano.insp");
            // The panorama file only has to exist; its content stays empty.
            File.WriteAllText(source, "");
            var image = new ImageMetadata(source, new Size(6080, 3040), new Point2D(3040, 1520), 0.001, new Vector2D(1, 1),
                Array.Empty<double>(), Array.Empty<double>(), new Point3D(0, 0, 2),
                new Vector3D(0, 1, 0), new Vector3D(0, 0, 1), false, true);
            var type = typeof(ExportTrackCommand).Assembly.GetType("Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Images.CopyImagesTask")!;
            var task = Activator.CreateInstance(type, new ImageMetadata[] { image }, Directory.CreateTempSubdirectory("copied").FullName, true)!;
            // A reflected call wraps any exception in TargetInvocationException, and the task then
            // holds that exception inside an AggregateException.
            var run = Task.Run(() => type.GetMethod("Run")!.Invoke(task, new object[] { new Progress<ProgressInfo>(), CancellationToken.None }));

            // The timeout turns a hang into a failed assertion instead of a test run that never
            // ends.
            Assert.True(((IAsyncResult)run).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(60)), "the copy run did not end");
            var error = Assert.IsType<InvalidDataException>(Assert.IsType<TargetInvocationException>(run.Exception!.InnerException).InnerException);
            // Finding the last of the 5000 lines in the message shows that the whole stderr output
            // was read.
            Assert.Contains("warning: seam 4999 could not be blended", error.Message);
        }
        finally
        {
            // The stitcher folder sits beside the test binaries rather than in a temporary folder,
            // so it is removed even when an assertion fails.
            Directory.Delete(stitcherDir, true);
        }
    }
}
