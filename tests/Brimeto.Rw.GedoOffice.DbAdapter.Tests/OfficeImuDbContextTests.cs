/*
 * Reads and writes, through OfficeImuDbContext, a temporary GEDO Office IMU database built by
 * SieFile, with height and position references switched off. Each test makes its own file, so a
 * write in one test cannot reach another.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core;
using Xunit;

namespace Brimeto.Rw.GedoOffice.DbAdapter.Tests
{
    public class OfficeImuDbContextTests
    {
        [Fact]
        public void ReadJobsGroupsTheVisibleJobsLinesAndPoints()
        {
            using var file = new SieFile();
            using var context = new OfficeImuDbContext(file.Path, loadHeightAndPositionReferences: false);

            // The fixture's second job has h = 1 and is left out, so only one job remains.
            var job = Assert.Single(context.ReadJobs());
            Assert.Equal(1, job.Id);
            Assert.Equal("Job A", job.Name);
            Assert.Equal(Guid.Parse("6f9619ff-8b86-d011-b42d-00cf4fc964ff"), job.JobGuid);
            var line = Assert.Single(job.Lines);
            Assert.Equal(10, line.Id);
            Assert.Equal(12.5, line.Chainage);
            Assert.Equal(Direction.Backward, line.ChainageDirection);
            // The points were stored in the order 3, 1, 2; the order 1, 2, 3 matches their d
            // values of 100, 200 and 300.
            Assert.Equal(new[] { 1, 2, 3 }, line.Points.Select(p => p.PointId));
        }

        [Fact]
        public void RawDataBlobOfALineIsReadWhole()
        {
            using var file = new SieFile();
            using var context = new OfficeImuDbContext(file.Path, false);
            var line = context.ReadJobs().Single().Lines.Single();

            var bytes = context.ReadIMUBinaryRawData(line);

            // The fixture fills the blob with the bytes 0, 1, 2 and onward, so a last byte of 127
            // shows that all 128 bytes came back.
            Assert.Equal(128, bytes.Length);
            Assert.Equal(127, bytes[127]);
        }

        [Fact]
        public void RawDataBlobShorterThan100BytesIsRejected()
        {
            using var file = new SieFile(rawBlobLength: 99);
            using var context = new OfficeImuDbContext(file.Path, false);
            var line = context.ReadJobs().Single().Lines.Single();

            // At 99 bytes the blob is one byte under 100, and the read throws DataException.
            Assert.Throws<DataException>(() => context.ReadIMUBinaryRawData(line));
        }

        [Fact]
        public void SettingsAndProgramVersionsAreParsed()
        {
            using var file = new SieFile();
            using var context = new OfficeImuDbContext(file.Path, false);

            Assert.Equal(1.435, context.ReadReferenceGauge());
            Assert.Equal(1.5, context.ReadBaseCant());
            // The stored text is "2.4.1 build 7"; the trailing words are dropped in the Version.
            Assert.Equal(new Version(2, 4, 1), context.EnumerateProgramVersions().First(v => v.Key == "GEDO IMU").Value);
            Assert.True(context.TryGetDateTimeOfLastEdit(out var lastEdit));
            // 5000 is the largest ts value among the fixture's points.
            Assert.Equal(5000, lastEdit.UtcTicks);
        }

        [Fact]
        public void PauseOffsetIsWrittenToThePoint()
        {
            using var file = new SieFile();
            // The context is disposed before a separate connection reads the row back.
            using (var context = new OfficeImuDbContext(file.Path, false))
                context.UpdatePauseOffset(2, 0.25);

            using var connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + file.Path);
            connection.Open();
            using var command = new System.Data.SQLite.SQLiteCommand("SELECT c FROM gimp WHERE i=2", connection);
            // Column c is TEXT, so the offset comes back as the string "0.25".
            Assert.Equal("0.25", command.ExecuteScalar());
        }

        [Fact]
        public void AMissingFileIsNotCreated()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sie");
            // SQLite would create an empty file when opening a missing path; here the constructor
            // throws instead and the path stays absent.
            Assert.Throws<FileNotFoundException>(() => new OfficeImuDbContext(path, false));
            Assert.False(File.Exists(path));
        }
    }
}
