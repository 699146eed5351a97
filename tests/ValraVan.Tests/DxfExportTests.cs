/*
 * Runs the DXF jobs of AnalysisDataPanel on the UI thread. Each panel has as its parent a Form1
 * built by MainWindow, and each test reads a profile through ReadSection from a .clr file in a
 * per-test temporary folder. The tests check the string list from CreateDxfStringList with the
 * default drawing and with the shipped template. They also run the Update DXF section handler
 * through reflection and run the batch export through FormBatchDxfExport. The template, default
 * drawing and other files are read from under the application folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using SiReferences;
using ValraVan.Forms.Analysis;
using Veldemex.Units;
using Xunit;
using ZalvaVia;

namespace ValraVan.Tests
{
    /// <summary>
    /// The DXF jobs of the Sections panel: one section with and without template, update DXF
    /// section and the DXF batch. They read the main window's unit, registry and application
    /// folder; the tests start behind the licence check with a main window whose constructor never
    /// ran (so no check is passed) and set those three fields as the constructor sets them.
    /// </summary>
    public class DxfExportTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder, deleted recursively in Dispose.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public DxfExportTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private static Form1 MainWindow()
        {
            // No constructor code runs; the finalizer is suppressed and only the unit manager,
            // registry and application folder are set.
            var form = (Form1)FormatterServices.GetUninitializedObject(typeof(Form1));
            GC.SuppressFinalize(form);
            form.UnitManager = new UnitManager(DistEnum.METER);
            form.Registry = new SiRegistry("Brimeto", "ValraVan.Tests");
            form.FolderApplication = AppDomain.CurrentDomain.BaseDirectory;
            return form;
        }

        /// <summary>A raw profile (.clr) at chainage 1234.5 m with one line on the straight polyline layer.</summary>
        private ClassSection ReadSection()
        {
            var file = Path.Combine(_folder, "s1.clr");
            // A header with the chainage and both rail positions, then three scan points written
            // as x;y;value separated by semicolons.
            File.WriteAllLines(file, new[] { "[HEADER]", "Station=1234.5", "LeftRail=-0.7175", "RightRail=0.7175", "[SCAN]", "-1.5;0.25;100", "0;4.5;100", "1.2;0.3;100" });
            var parameters = new AnalysisParameters(1);
            // Local coordinates, with DxfList[0] given the shipped template and a client name that
            // the template tests look for.
            parameters.Common.CoordSystem = CoordinateSystems.Local;
            parameters.DxfList[0].DxfTemplate = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DxfTemplates", "Template_A.dxf");
            parameters.DxfList[0].DxfTemplateClient = "Client X";
            var section = new ClassSection(new UnitManager(), parameters);
            section.ReadClrFile(file, 0);
            // This line on the straight-polyline layer gives the export at least one LINE entity.
            section.ObjectList.Add(new SiGeoLine(-1.5, 0.25, 0, 4.5) { Layer = parameters.Common.LayerPolylineStraight.Name });
            return section;
        }

        /// <summary>
        /// Index of the ENTITIES marker, or -1 when there is none.
        /// </summary>
        private static int EntitiesAt(string[] lines) => Array.FindIndex(lines, l => l.Trim() == "ENTITIES");

        [Fact]
        public void A_section_without_template_is_written_into_the_default_drawing_after_its_entities_marker()
        {
            UiThread.Run(() =>
            {
                using (var panel = new AnalysisDataPanel { Parent = MainWindow() })
                {
                    var section = ReadSection();
                    var template = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "default.dxf");

                    var lines = AnalysisDataPanel.CreateDxfStringList(panel, section, template).ToArray();

                    var layer = section.LayerList.GetByName(section.Parameters.Common.LayerPolylineStraight.Name);
                    var entities = EntitiesAt(lines);
                    // After ENTITIES comes the group code 0 and then the entity type, so LINE is
                    // two lines on.
                    Assert.Equal("LINE", lines[entities + 2].Trim());
                    // The layer's user name must appear between ENTITIES and the next ENDSEC.
                    Assert.Contains(layer.UserName, lines.Skip(entities).TakeWhile(l => l.Trim() != "ENDSEC").Select(l => l.Trim()));
                    Assert.Equal("EOF", lines.Last().Trim());
                    // New entities take handles from the template's $HANDSEED (1000), which then moves past them.
                    Assert.Equal("1000", lines[entities + 4].Trim());
                    // The $HANDSEED value sits two lines after the name, past its group code.
                    var seed = Array.FindIndex(lines, l => l.Trim() == "$HANDSEED") + 2;
                    // The value is parsed as hexadecimal, and it must have moved past the handles
                    // taken from 0x1000.
                    Assert.True(Convert.ToInt64(lines[seed].Trim(), 16) > 0x1000);
                }
            });
        }

        [Fact]
        public void A_section_with_the_shipped_template_has_its_placeholders_filled()
        {
            UiThread.Run(() =>
            {
                using (var panel = new AnalysisDataPanel { Parent = MainWindow() })
                {
                    var section = ReadSection();

                    var lines = AnalysisDataPanel.CreateDxfStringList(panel, section, section.Parameters.DxfList[0].DxfTemplate);

                    // Placeholders are written as _NAME_; none may be left in the output.
                    Assert.DoesNotContain(lines, l => l.StartsWith("_") && l.EndsWith("_"));
                    Assert.Contains("Client X", lines);
                    // Chainage 1234.5 is written with three decimals, as 1234.500.
                    Assert.Contains(lines, l => l.StartsWith("1234.500"));
                    // 1.435 matches the spacing of the rails at -0.7175 and 0.7175 in the .clr
                    // header.
                    Assert.Contains(lines, l => l.StartsWith("1.435"));
                }
            });
        }

        [Fact]
        public void Update_DXF_section_replaces_old_dimensions_by_the_automatic_ones()
        {
            UiThread.Run(() =>
            {
                using (var panel = new AnalysisDataPanel { Parent = MainWindow() })
                {
                    var section = ReadSection();
                    var common = section.Parameters.Common;
                    // Adds the automatic constant-horizontal dimension to the operations the
                    // update runs.
                    section.Parameters.DxfList[0].DimensionOperations.Add((int)GraphControl.MyMode.DimAutoConstHorizontal);
                    // A closed clearance rectangle from x = -1.6 to 1.6 and height 0 to 4.5,
                    // inside the open wall outline from x = -2.5 to 2.5 and height 0 to 5.
                    var clearance = new SiGeoPolyline().Add(-1.6, 0).Add(1.6, 0).Add(1.6, 4.5).Add(-1.6, 4.5);
                    clearance.IsClosed = true;
                    clearance.Layer = common.LayerClearance.Name;
                    var wall = new SiGeoPolyline().Add(-2.5, 0).Add(-2.5, 5).Add(2.5, 5).Add(2.5, 0);
                    wall.Layer = common.LayerPolylineStraight.Name;
                    section.ObjectList.Add(clearance);
                    section.ObjectList.Add(wall);
                    // A dimension already present before the update; the update is expected to
                    // remove it.
                    var stale = new SiGeoLine(5, 5, 6, 6) { Layer = common.LayerDimensions.Name };
                    section.ObjectList.Add(stale);
                    // The tree mirrors the panel's layout: type node (Dxf), then set node (tagged
                    // with the parameters), then section node; the section node is selected before
                    // the handler runs.
                    var node = new TreeNode(section.Name) { Tag = section };
                    var type = new TreeNode("Dxf") { Tag = AnalysisDataPanel.EvaluationType.Dxf };
                    type.Nodes.Add(new TreeNode("Dxf A") { Tag = section.Parameters });
                    type.Nodes[0].Nodes.Add(node);
                    panel.TreeViewEvaluation.Nodes.Add(type);
                    panel.TreeViewEvaluation.SelectedNode = node;
                    panel.Section = section;
                    panel.GraphControl.SetSectionToGraf(node);

                    typeof(AnalysisDataPanel).GetMethod("toolStripItemUpdateDxfSection_Click", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(panel, new object[] { null, EventArgs.Empty });

                    // Collects what lies on the dimension layer after the update: the old line
                    // must be gone and new dimensions must be present.
                    var dimensions = section.ObjectList.SelectObjectsOfLayer(common.LayerDimensions.Name).Cast<SiGeoObject>().ToList();
                    Assert.DoesNotContain(stale, dimensions);
                    Assert.NotEmpty(dimensions);
                }
            });
        }

        [Fact]
        public void The_DXF_batch_writes_one_file_per_selected_section_into_the_export_folder()
        {
            UiThread.Run(() =>
            {
                var main = MainWindow();
                // The batch export writes into the folder stored under this registry key.
                main.Registry.WriteKeyString("Analysis", "FolderBatchDxfExport", _folder);
                using (var panel = new AnalysisDataPanel { Parent = main })
                {
                    // The set node has no Tag; its single child carries the section.
                    var set = new TreeNode("Dxf A");
                    set.Nodes.Add(new TreeNode("s1") { Tag = ReadSection() });

                    using (var form = new FormBatchDxfExport(panel, set) { LastWidth = 500, LastHeight = 300 })
                    {
                        // The form is shown before the button is clicked.
                        form.Show();
                        ((Button)form.Controls.Find("buttonExport", true).Single()).PerformClick();

                        Assert.Empty(form.ErrorList);
                        // The file is named after the set node and the section node, joined by an
                        // underscore.
                        var lines = File.ReadAllLines(Path.Combine(_folder, "Dxf A_s1.dxf"));
                        Assert.Contains("Client X", lines);
                    }
                }
            });
        }
    }
}
