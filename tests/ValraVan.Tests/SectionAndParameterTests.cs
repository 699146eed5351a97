/*
 * Tests reading a .clr raw profile into a ClassSection and the XML round trip of
 * AnalysisParameters. Each test works in its own temporary folder, which Dispose removes.
 */
using System;
using System.IO;
using ValraVan.Forms.Analysis.Banedanmark;
using Veldemex.Units;
using Xunit;

namespace ValraVan.Tests
{
    public class SectionAndParameterTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public SectionAndParameterTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void A_clr_raw_profile_is_read_with_its_station_name_and_points()
        {
            var file = Path.Combine(_folder, "scan.clr");
            // The scan holds a full point, a point with an empty third field, and a line that is
            // not a point. Two points are expected, so the empty field is accepted and the text
            // line is skipped.
            File.WriteAllLines(file, new[]
            {
                "[HEADER]",
                "ScanBaseName=Scan 2020-05-04",
                "Station=1234.5",
                "[SCAN]",
                "1.5;2.25;100",
                "-0.75;3;",
                "not a point",
            });
            var parameters = new AnalysisParameters(1);
            // The rail system: the points are not turned by the cant of a track (this file has none).
            parameters.Common.CoordSystem = CoordinateSystems.Local;
            var section = new ClassSection(new UnitManager(), parameters);

            section.ReadClrFile(file, 0);

            Assert.Equal("Scan 2020-05-04", section.ScanBaseName);
            Assert.Equal(1234.5, section.Station, 9);
            // The section's name is its station string.
            Assert.Equal(section.StationStr, section.Name);
            Assert.Equal(2, section.OrgFullPliste.Count);
            // X is kept as a float, hence -0.75f.
            Assert.Equal(-0.75f, section.OrgFullPliste[1].X);
        }

        [Fact]
        public void The_parameter_file_keeps_every_evaluation_list()
        {
            var file = Path.Combine(_folder, "AnalysisParameters.xml");
            var parameters = new AnalysisParameters(1);
            parameters.DxfList[0].Name = "Dxf A";
            // Dimension operations are saved as the int values of GraphControl.MyMode.
            parameters.DxfList[0].DimensionOperations.Add((int)GraphControl.MyMode.DimAutoConstVertical);
            // The Banedanmark entry replaces index 0, and the file read back holds exactly one
            // entry.
            parameters.BanedanmarkList[0] = new AnalysisParameterBanedanmark("Ban A", "", 5, 2, 1, "me", new DateTime(2020, 1, 2), 4, null);

            parameters.SaveToXml(file);
            var read = AnalysisParameters.ReadFromXml(file);

            Assert.Equal("Dxf A", read.DxfList[0].Name);
            Assert.Equal(new[] { (int)GraphControl.MyMode.DimAutoConstVertical }, read.DxfList[0].DimensionOperations);
            Assert.Single(read.BanedanmarkList);
            Assert.True(parameters.BanedanmarkList[0].IsEqual(read.BanedanmarkList[0]));
            // The read entry's Comment is perron, a value not among the constructor arguments
            // given here.
            Assert.Equal("perron", read.BanedanmarkList[0].Comment);
        }
    }
}
