using System;
using System.IO;
using System.Linq;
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
            string lockFile = Path.Combine(_dir, "line7", "project.lock");
            string exportDir = Directory.CreateDirectory(Path.Combine(_dir, "out")).FullName;

            var project = GedoScan2Project.CreateNew(file);
            Assert.True(File.Exists(lockFile));
            Assert.True(Directory.Exists(project.ObjectDirectory));
            project.ExportCurrentDirectory = exportDir;
            project.MeasurementsMetadata.Add(new MeasurementMetadata("run1", MeasurementSource.LaserScanner));
            project.Close();
            Assert.False(File.Exists(lockFile));
            Assert.Null(GedoScan2Project.Current);

            File.WriteAllLines(lockFile, new[] { "user=someone", "host=elsewhere", "pid=4242", "pname=office" });
            var ex = Assert.Throws<LockAcquisitionException>(() => GedoScan2Project.OpenExisting(file));
            Assert.Equal("someone", ex.UserName);
            Assert.True(File.Exists(lockFile));
            File.Delete(lockFile);

            var reopened = GedoScan2Project.OpenExisting(file);
            try
            {
                Assert.Same(reopened, GedoScan2Project.Current);
                Assert.True(File.Exists(lockFile));
                Assert.Equal("line7", reopened.ProjectName);
                Assert.Equal(exportDir, reopened.ExportCurrentDirectory);
                var measurement = Assert.Single(reopened.MeasurementsMetadata);
                Assert.Equal(("run1", MeasurementSource.ImportedFromLas), (measurement.Name, measurement.Source));
            }
            finally
            {
                reopened.Close();
            }
        }
    }
}
