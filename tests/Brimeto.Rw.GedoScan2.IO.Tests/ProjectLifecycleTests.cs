/*
 * Tests a project's whole life: creating it, locking it, closing it, reopening it and importing
 * scans into its SDE database. A project lives in a .gs2 file next to a folder of the same name
 * that holds project.lock, and GedoScan2Project.Current points to the open project until Close.
 * SDE must be initialized once before any project with a database is created, so the tests that
 * need it first touch the shared Lazy. Every test that opens a project closes it in a finally
 * block so the lock file and Current are released even when an assertion fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Brimeto.Rw.GedoScan2.IO.Database;
using Brimeto.Rw.GedoScan2.IO.Exceptions;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.Project.Measurement;
using Brimeto.Sde;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Brimeto.Rw.GedoScan2.IO.Tests
{
    /// <summary>
    /// A project opens its SDE database through the engine stand-in, which holds one open database
    /// per process.
    /// </summary>
    public class ProjectLifecycleTests : IDisposable
    {
        /// <summary>
        /// SdeContext.Initialize runs at most once for all tests in the process, on the first read
        /// of Value.
        /// </summary>
        private static readonly Lazy<bool> SdeInitialized = new(() =>
        {
            SdeContext.Initialize(NullLoggerFactory.Instance);
            return true;
        });

        private readonly string _dir = Directory.CreateTempSubdirectory("gs2project").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void ANewProjectReopensWithWhatWasSavedUnlessAnotherUserHoldsIt()
        {
            _ = SdeInitialized.Value;
            string file = Path.Combine(_dir, "line7.gs2");
            // The lock file sits in a folder named after the project file without its extension.
            string lockFile = Path.Combine(_dir, "line7", "project.lock");
            string exportDir = Directory.CreateDirectory(Path.Combine(_dir, "out")).FullName;

            var project = GedoScan2Project.CreateNew(file);
            Assert.True(File.Exists(lockFile));
            Assert.True(Directory.Exists(project.ObjectDirectory));
            project.ExportCurrentDirectory = exportDir;
            project.MeasurementsMetadata.Add(new MeasurementMetadata("run1", MeasurementSource.LaserScanner));
            // Closing saves the project, deletes its lock and clears Current.
            project.Close();
            Assert.False(File.Exists(lockFile));
            Assert.Null(GedoScan2Project.Current);

            // A lock file written by another user and host makes the project look held elsewhere.
            File.WriteAllLines(lockFile, new[] { "user=someone", "host=elsewhere", "pid=4242", "pname=office" });
            // Opening a project held by someone else fails with the holder's name, and the foreign
            // lock file is left in place.
            var ex = Assert.Throws<LockAcquisitionException>(() => GedoScan2Project.OpenExisting(file));
            Assert.Equal("someone", ex.UserName);
            Assert.True(File.Exists(lockFile));
            File.Delete(lockFile);

            // With the foreign lock gone, opening succeeds and takes the lock again.
            var reopened = GedoScan2Project.OpenExisting(file);
            try
            {
                Assert.Same(reopened, GedoScan2Project.Current);
                Assert.True(File.Exists(lockFile));
                Assert.Equal("line7", reopened.ProjectName);
                // The export folder and the measurement list were saved on Close and come back on
                // opening.
                Assert.Equal(exportDir, reopened.ExportCurrentDirectory);
                var measurement = Assert.Single(reopened.MeasurementsMetadata);
                Assert.Equal(("run1", MeasurementSource.ImportedFromLas), (measurement.Name, measurement.Source));
            }
            finally
            {
                reopened.Close();
            }
        }

        [Fact]
        public void AProjectFileThatFailsToLoadLeavesTheProjectUnlocked()
        {
            string file = Path.Combine(_dir, "broken.gs2");
            File.WriteAllText(file, "not a project");

            // The file cannot be read as a project, so OpenExisting throws from deserialization;
            // this test does not need SDE because loading fails first.
            Assert.Throws<System.Runtime.Serialization.SerializationException>(() => GedoScan2Project.OpenExisting(file));

            // A failed load leaves neither a lock file nor a Current project behind.
            Assert.False(File.Exists(Path.Combine(_dir, "broken", "project.lock")));
            Assert.Null(GedoScan2Project.Current);
        }

        [Fact]
        public void AScanExportedAsLasComesBackThroughTheLasImportWithItsColours()
        {
            _ = SdeInitialized.Value;
            var project = GedoScan2Project.CreateNew(Path.Combine(_dir, "las.gs2"));
            try
            {
                Brimeto.Sde.Database db = project.Database;
                var stream = new ScanStream2(db);
                // The arguments are X, Y, Z, intensity and red, green, blue; large coordinates
                // with four decimals check that precision survives the LAS round trip.
                stream.AddPoint(500000.1234, 6000000.5, 12.25, 0.5f, 255, 128, 0);
                stream.AddPoint(500010.0, 6000001.0, 13.0, 1f, 10, 20, 30);
                // Closing the stream stores the scan and returns its ID for the export.
                ScanId scan = stream.Close();
                string file = Path.Combine(_dir, "run1.laz");

                // as the cloud upload (035) exports a scan: LAS 1.4 with colour
                db.ExportLas(new DbObject[] { scan }, file, new LasExportParameters(default(SdeUnit))
                {
                    LasVersion = SdeLasVersion.LasExportVersion14,
                    ExportColor = true,
                }, null, 0);
                byte[] header = File.ReadAllBytes(file);
                Assert.Equal("LASF", Encoding.ASCII.GetString(header, 0, 4));
                // In the LAS header, bytes 24 and 25 hold the major and minor version and byte 104
                // the point data format; the test expects 1, 4 and 7.
                Assert.Equal((1, 4, 7), (header[24], header[25], header[104]));

                var imported = new ImportScanService(MeasurementSource.ImportedFromLas, db, false, 0)
                    .ImportFiles(new[] { file }, "run1", new Progress<int>(), CancellationToken.None);
                // The imported scan is read back point by point from the same database.
                var points = new SdeCloudIterator(new Cloud(db.GetScan(Assert.Single(imported).ScanId))).ToList();
                Assert.Equal(2, points.Count);
                Assert.Equal(500000.1234, points[0].X, 4);
                Assert.Equal(6000000.5, points[0].Y, 4);
                Assert.Equal(13.0, points[1].Z, 4);
                // Intensity comes back as luminance: 0.5 becomes 128 and 1 becomes 255, and the
                // colours are kept exactly.
                Assert.Equal((128, 255, 128, 0), (points[0].Luminance, points[0].R, points[0].G, points[0].B));
                Assert.Equal((255, 10, 20, 30), (points[1].Luminance, points[1].R, points[1].G, points[1].B));
            }
            finally
            {
                project.Close();
            }
        }

        [Fact]
        public void AnAsciiImportCancelledAfterItsFirstScanLeavesNoScanBehind()
        {
            _ = SdeInitialized.Value;
            var project = GedoScan2Project.CreateNew(Path.Combine(_dir, "pts.gs2"));
            try
            {
                string file = Path.Combine(_dir, "run1.pts");
                // The first line gives the point count; each of the four lines after it holds X,
                // Y, Z and intensity.
                File.WriteAllLines(file, new[] { "4", "1 2 3 0", "2 2 3 0", "3 2 3 0", "4 2 3 0" });
                using var cts = new CancellationTokenSource();

                // two points a scan: the user cancels once the first scan is stored
                var imported = new ImportScanService(MeasurementSource.ImportedFromAscii, project.Database, false, 2)
                    .ImportFiles(new[] { file }, "run1", new CancelAt(50, cts), cts.Token);

                // A cancelled import returns null and removes the scan it had already stored, so
                // the database has no scans left.
                Assert.Null(imported);
                Assert.Empty(project.Database.GetScanIdList());
            }
            finally
            {
                project.Close();
            }
        }

        /// <summary>
        /// Cancels the token as soon as reported progress reaches the given percentage; later
        /// reports call Cancel again, which does nothing more.
        /// </summary>
        private sealed class CancelAt(int percent, CancellationTokenSource cts) : IProgress<int>
        {
            public void Report(int value)
            {
                if (value >= percent) cts.Cancel();
            }
        }
    }
}
