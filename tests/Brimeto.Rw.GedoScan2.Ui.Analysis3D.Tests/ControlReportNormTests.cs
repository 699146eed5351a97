/*
 * Writes norm CSV files into a temporary directory and reads them with
 * ControlReportNorm.TryCreateFromFile. A twelve-field line is accepted, and the norm is named
 * after its file. A line with eleven fields, a letter, or a decimal comma is rejected. Dispose
 * deletes the directory.
 */
using System;
using System.IO;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ObjectRegistrationTool.LineExportDialog.PlatFormControlReport;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.Tests
{
    /// <summary>
    /// The tolerance norm of the platform control report, read from its CSV file.
    /// </summary>
    public class ControlReportNormTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("a3dnorm").FullName;

        private string Write(string name, string content)
        {
            var file = Path.Combine(_dir, name);
            File.WriteAllText(file, content);
            return file;
        }

        [Fact]
        public void NormGivesToleranceInMetresAndRailOffsets()
        {
            // The last four fields hold millimetres: 25 becomes a lateral maximum of 0.025 m and
            // -5 a height minimum of -0.005 m.
            var file = Write("N1.csv", "30000;20000;1000;760;0.5;0.25;0.1;0.2;-10;25;-5;15\n");

            Assert.True(ControlReportNorm.TryCreateFromFile(file, out var norm));
            // The name is the file name without its extension.
            Assert.Equal("N1", norm.Name);
            Assert.Equal(0.025, norm.ToleranceLateralMax, 9);
            Assert.Equal(-0.005, norm.ToleranceHeightMin, 9);
            var inner = norm.GetOffsetInnerRail(-300, 0.1);
            Assert.Equal(1.15, inner.Lateral, 9);
            Assert.Equal(0.75, inner.Height, 9);
        }

        [Theory]
        [InlineData("30000;20000;1000;760;0.5;0.25;0.1;0.2;-10;25;-5\n")]
        [InlineData("30000;20000;1000;760;x;0.25;0.1;0.2;-10;25;-5;15\n")]
        [InlineData("30000;20000;1000;760;0,5;0.25;0.1;0.2;-10;25;-5;15\n")]
        public void IncompleteOrUnreadableNormIsRejected(string content)
        {
            Assert.False(ControlReportNorm.TryCreateFromFile(Write("bad.csv", content), out _));
        }

        public void Dispose() => Directory.Delete(_dir, true);
    }
}
