/*
 * Tests the section exports and the saved analysis state on sections built from a small .clr
 * profile written to a temporary folder for each test. ReadSection is the shared setup: it writes
 * a header and three scan points, sets local coordinates and reads the file into a ClassSection,
 * so every test starts from the same chainage, rails and points. The export tests check the lines
 * or CSV rows produced. The state test writes trees and sections with BinaryFormatter, reads them
 * back through the panel's private binder, and rebuilds fresh trees and sections on a panel.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows.Forms;
using ValraVan.Forms.Analysis.ClearRoute;
using Veldemex.Units;
using Xunit;
using ZalvaVia;

namespace ValraVan.Tests
{
    /// <summary>
    /// The export and state jobs of the Sections panel, called on their own classes (behind the
    /// licence check, which the tests never pass): ClearRoute file of one section, batch metadata
    /// CSV and the saved analysis state (.ana).
    /// </summary>
    public class ExportAndStateTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder. The
        /// constructor creates it and Dispose deletes it with all its contents, so the .clr and
        /// export files of different tests never collide.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public ExportAndStateTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>A raw profile (.clr) of one standard-gauge track without cant, at chainage 1234.5 m.</summary>
        private ClassSection ReadSection(string name, AnalysisParameters parameters)
        {
            var file = Path.Combine(_folder, name + ".clr");
            File.WriteAllLines(file, new[]
            {
                "[HEADER]",
                "ScanBaseName=Scan_20200504103000",
                "Station=1234.5",
                "CenterLine=100;200;30",
                "LeftRail=-0.7175",
                "RightRail=0.7175",
                "Cant=0",
                "Radius=800",
                "[SCAN]",
                "-1.5;0.25;100",
                "0;4.5;100",
                "1.2;0.3;100",
            });
            // The parameters object is the caller's own, so this setting also reaches anything
            // else that holds it, such as the node tag in the CSV test.
            parameters.Common.CoordSystem = CoordinateSystems.Local;
            var section = new ClassSection(new UnitManager(), parameters);
            section.ReadClrFile(file, 0);
            return section;
        }

        [Fact]
        public void A_ClearRoute_file_of_one_section_holds_its_header_track_rails_and_outline()
        {
            var section = ReadSection("a", new AnalysisParameters(1));
            // Per the assertions below, the line runs from (-1.5, 0.25) to (0, 4.5).
            section.ObjectList.Add(new SiGeoLine(-1.5, 0.25, 0, 4.5) { Layer = "Outline" });
            // The SC0 extension appears both in the generated file name and in the FLN line.
            var parameters = new AnalysisParameterClearRoute { ExportFileExtension = "SC0" };

            var export = new ClearRouteExport(section, parameters);
            var lines = export.EnumerateLines().ToList();

            // DIST from the chainage (1234.5 m), track letter A, DATE from the scan name.
            Assert.Equal("001234AK.SC0", export.GeneratedFilename);
            Assert.Equal("VER=3.00", lines[0]);
            Assert.Contains("DATE=04/05/2020", lines);
            // DIST is the chainage in kilometres with six decimals: 1234.5 m / 1000 gives
            // 1.234500.
            Assert.Contains("DIST=1.234500", lines);
            Assert.Contains("FLN=001234AK.SC0", lines);
            // The header radius of 800 comes out negated.
            Assert.Contains("RAD1=-800", lines);
            // Rails and the line, measured from the left rail.
            Assert.Contains("+00.0000 +00.0000 006", lines);
            // The right rail sits one gauge from the left: 0.7175 - (-0.7175) = 1.4350.
            Assert.Contains("+01.4350 +00.0000 007", lines);
            // Each x is shifted by the left rail offset: -1.5 + 0.7175 = -0.7825 and 0 + 0.7175 =
            // +0.7175, while the heights 0.25 and 4.5 stay unchanged. The two ends of the line
            // carry codes 001 and 002, and the rails carry 006 and 007.
            Assert.Contains("-00.7825 +00.2500 001", lines);
            Assert.Contains("+00.7175 +04.5000 002", lines);
        }

        [Fact]
        public void A_ClearRoute_SCP_file_leaves_out_the_per_track_radius_and_cant_limits()
        {
            var section = ReadSection("b", new AnalysisParameters(1));

            var lines = new ClearRouteExport(section, new AnalysisParameterClearRoute { ExportFileExtension = "SCP" }).EnumerateLines().ToList();

            Assert.Contains("RAD1=-800", lines);
            // Only the extension differs from the SC0 case, and it decides whether the R-J, C+J
            // and VRA limit lines are left out while RAD1 stays.
            Assert.DoesNotContain(lines, l => l.StartsWith("R-J") || l.StartsWith("C+J") || l.StartsWith("VRA"));
        }

        [Fact]
        public void The_batch_metadata_CSV_has_one_line_per_section_of_the_evaluation_node()
        {
            var parameters = new AnalysisParameters(1);
            // The node's tag holds the parameter set and each child's tag holds a section. The
            // second child has no tag, yet the file still has only a header and one row, so
            // children without a section are skipped.
            var node = new TreeNode("Dxf A") { Tag = parameters };
            node.Nodes.Add(new TreeNode("s1") { Tag = ReadSection("s1", parameters) });
            node.Nodes.Add(new TreeNode("no section"));
            var file = Path.Combine(_folder, "meta.csv");

            // METER units make the last column read m.
            new AnalysisBatchMetadataExport(node).Export(file, new UnitManager(DistEnum.METER));

            var lines = File.ReadAllLines(file);
            Assert.Equal(2, lines.Length);
            Assert.Equal("Name;Chainage;Gauge;Cant;East;North;Elevation;Unit", lines[0]);
            var values = lines[1].Split(';');
            // The name column is skipped, and decimal commas become points so the check holds in
            // any culture. Gauge 1.435 is the distance between the rails at ±0.7175, and East,
            // North and Elevation come from CenterLine=100;200;30.
            Assert.Equal(new[] { "1234.500", "1.435", "0.000", "100.000", "200.000", "30.000", "m" }, values.Skip(1).Select(v => v.Replace(',', '.')));
        }

        [Fact]
        public void The_analysis_state_restores_its_trees_and_the_deactivated_points()
        {
            // TreeView and the panel are WinForms controls, so the test body runs through
            // UiThread.Run.
            UiThread.Run(() =>
            {
                var parameters = new AnalysisParameters(1);
                parameters.FilterList[0].Name = "Filter A";
                parameters.DxfList[0].Name = "Dxf A";
                var section = ReadSection("c", parameters);
                // The second scan point gets the deactivated colour. The saved state must carry
                // this mark over to a section that is read again.
                section.OrgFullPliste[1].C = parameters.Common.ColorDeactivated;
                var sections = new ClassSectionList { section };

                // The filtered tree is filter node, then section. The evaluation tree is type node
                // (tagged EvaluationType.Dxf), then set node (tagged with the parameters), then
                // section.
                var filtered = new TreeView();
                var filterNode = new TreeNode("Filter A") { Tag = parameters };
                filterNode.Nodes.Add(new TreeNode(section.Name) { Tag = section });
                filtered.Nodes.Add(filterNode);
                var evaluation = new TreeView();
                var typeNode = new TreeNode("Dxf") { Tag = AnalysisDataPanel.EvaluationType.Dxf };
                var setNode = new TreeNode("Dxf A") { Tag = parameters };
                setNode.Nodes.Add(new TreeNode(section.Name) { Tag = section });
                typeNode.Nodes.Add(setNode);
                evaluation.Nodes.Add(typeNode);

                // Written and read as AnalysisDataPanel keeps CurrentState.ana.
                var file = Path.Combine(_folder, "CurrentState.ana");
                using (var stream = File.Create(file))
                {
                    new BinaryFormatter().Serialize(stream, new SaveClassAnalysis(parameters.Common, sections, filtered, evaluation));
                }

                SaveClassAnalysis read;
                using (var stream = File.OpenRead(file))
                {
                    // The panel's own binder is used for reading, so the type limits match those
                    // the program applies to CurrentState.ana.
                    read = (SaveClassAnalysis)new BinaryFormatter { Binder = SaveFileBinder() }.Deserialize(stream);
                }

                using (var panel = new AnalysisDataPanel())
                {
                    // What the panel's Show sets up before a project is loaded.
                    panel.Parameters = new AnalysisParameters(1);
                    // The Dxf entry's caption, Dxf-Export, is what the restored type node shows in
                    // place of the saved caption Dxf.
                    panel.evaluationTypeList = new AnalysisEvaluationTypeList
                    {
                        new AnalysisEvaluationType(AnalysisDataPanel.EvaluationType.Dxf, "Dxf-Export", "", null, null, null, 3),
                    };
                    // A fresh read of the same .clr with its own parameters plays the part of a
                    // reloaded project. Deserialize must match it to the saved section and apply
                    // the deactivation again.
                    var reloaded = new ClassSectionList { ReadSection("c", new AnalysisParameters(1)) };
                    var filtered2 = new TreeView();
                    var evaluation2 = new TreeView();

                    read.Deserialize(panel, reloaded, filtered2, evaluation2);

                    Assert.Equal(parameters.Common.ColorDeactivated, reloaded[0].OrgFullPliste[1].C);
                    // Only point 1 was marked, so point 0 must keep a colour other than the
                    // deactivated one.
                    Assert.NotEqual(parameters.Common.ColorDeactivated, reloaded[0].OrgFullPliste[0].C);
                    Assert.Equal("Filter A", filtered2.Nodes[0].Text);
                    Assert.Equal(section.Name, filtered2.Nodes[0].Nodes[0].Text);
                    Assert.Equal("Dxf-Export", evaluation2.Nodes[0].Text);
                    Assert.Equal("Dxf A", evaluation2.Nodes[0].Nodes[0].Text);
                    var restored = (ClassSection)evaluation2.Nodes[0].Nodes[0].Nodes[0].Tag;
                    Assert.Equal(1234.5, restored.Station, 9);
                    // The restored section uses the panel's unit manager rather than the one it
                    // was read with.
                    Assert.Same(panel.UnitManager, restored.UnitManager);
                }
            });
        }

        /// <summary>The binder AnalysisDataPanel reads CurrentState.ana through.</summary>
        private static SerializationBinder SaveFileBinder()
        {
            // The private nested type is reached by its name through reflection. GetNestedType
            // returns null if that name changes, and CreateInstance then throws.
            return (SerializationBinder)Activator.CreateInstance(typeof(AnalysisDataPanel).GetNestedType("SaveFileBinder", BindingFlags.NonPublic));
        }

        [Fact]
        public void A_state_file_that_names_a_type_no_saved_state_holds_is_refused()
        {
            var stream = new MemoryStream();
            // A StringBuilder serializes without trouble but is not a type a saved state holds, so
            // the binder must refuse it.
            new BinaryFormatter().Serialize(stream, new StringBuilder("note"));
            // The stream is rewound so Deserialize reads from the start.
            stream.Position = 0;

            Assert.Throws<SerializationException>(() => new BinaryFormatter { Binder = SaveFileBinder() }.Deserialize(stream));
        }
    }
}
