/*
 * Drives AnalysisDataPanel with a Form1 parent made by GetUninitializedObject, so no Form1
 * constructor code runs. The test constructor sets only the fields the panel reads and points the
 * app-data folder at a fresh temporary folder, which Dispose deletes. WithPanel shows the panel on
 * the UI thread, with a timer that closes open forms every 200 ms, and then runs the test's
 * checks. Field and Click reach non-public fields and handlers by reflection. WriteSection creates
 * the .sect files that the project-listing tests place under base folder/ProjA/ScanAnalysis.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.IO.BinaryStreams.Sections;
using SiReferences;
using Veldemex.Units;
using Xunit;

namespace ValraVan.Tests
{
    /// <summary>
    /// The Sections panel as the main window shows it (its Show builds the parameters from the
    /// folder defaults and lists the projects of the base folder) and its editors as their menu
    /// items open and confirm them, behind the licence check: a main window whose constructor never
    /// ran, with the unit, registry and folders that constructor sets.
    /// </summary>
    public class AnalysisPanelTests : IDisposable
    {
        /// <summary>
        /// The expected ClearanceProfiles and RailFigures paths are built under this folder.
        /// </summary>
        private static readonly string ProgramFolder = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly Form1 _main;

        public AnalysisPanelTests()
        {
            Directory.CreateDirectory(_folder);
            // Every field starts out null or zero; only the fields assigned below are available to
            // the panel.
            _main = (Form1)FormatterServices.GetUninitializedObject(typeof(Form1));
            // Keeps the finalizer from running on a form that never went through its constructor.
            GC.SuppressFinalize(_main);
            _main.UnitManager = new UnitManager(DistEnum.METER);
            _main.Registry = new SiRegistry("Brimeto", "ValraVan.Tests");
            _main.FolderApplication = ProgramFolder;
            _main.FolderAppData = _folder;
            // The constructor's (English: empty) language document.
            typeof(Form1).GetField("languageDoc", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(_main, new XmlDocument());
            // A first start: no parameter file, no base folder, no project chosen.
            _main.Registry.WriteKeyString("Analysis", "FileParameters", "");
            // An empty FolderPC means no base folder; the tests that list projects overwrite it
            // with _folder before calling WithPanel.
            _main.Registry.WriteKeyString("FolderPC", "");
            _main.Registry.WriteKeyString("ProjectName", "");
        }

        public void Dispose()
        {
            // Deletes recursively, including any project folders a test created.
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Shows the panel and runs the test's work on it, on the UI thread; message boxes (the note
        /// on new parameters, an editor's error) are closed as they come up.
        /// </summary>
        private void WithPanel(Action<AnalysisDataPanel> work)
        {
            UiThread.Run(() =>
            {
                using (var timer = new Timer { Interval = 200 })
                using (var panel = new AnalysisDataPanel { Parent = _main })
                {
                    // ToList copies the open forms first, because closing a form changes
                    // Application.OpenForms while it is being enumerated.
                    timer.Tick += (s, e) => Application.OpenForms.Cast<Form>().ToList().ForEach(f => f.Close());
                    timer.Start();
                    // Show runs before the work, so the parameters and project list already exist
                    // when the checks start.
                    panel.Show();
                    work(panel);
                }
            });
        }

        /// <summary>
        /// Returns the value of a non-public instance field; a wrong name gives null from GetField
        /// and so a NullReferenceException.
        /// </summary>
        private static object Field(object owner, string name) =>
            owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

        /// <summary>
        /// Calls an event handler with a null sender and EventArgs.Empty.
        /// </summary>
        private static void Click(object owner, string handler) =>
            owner.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, new object[] { null, EventArgs.Empty });

        /// <summary>A .sect file of a straight track without design elements, as 020's writer writes it.</summary>
        private static void WriteSection(string file, double localChainage)
        {
            // 41 points 5 m apart cover northing 0 to 200, matched to chainage 1000 to 1200.
            var data = Enumerable.Range(0, 41).Select(i => new TrackDataPoint(0, 5.0 * i, 0, 0, 1.435, Side.Left, Side.Left)).ToList();
            var local = new LocalBSplineTrack(data, BSplineTrackSource.Brimeto, 1.435, 1.5, 0, double.NaN);
            var track = new BSplineTrack(local, new ChainageLine(data.Select(d => new Point3D(d.Easting, d.Northing, d.Elevation)), 1000, 1200));
            // Both scan points carry the value 1000 in their last argument.
            var points = new[] { new ScanSectionPoint(-1.5f, 0.25f, 0, 1000), new ScanSectionPoint(1.2f, 4.5f, 0, 1000) };
            // The writer is disposed before the stream, since the using blocks close in reverse
            // order.
            using (var stream = File.Create(file))
            using (var writer = new ScanSectionWriter(stream, new ScanSection("Model", DateTimeOffset.UtcNow, track, localChainage, 0.05, new BSplineTrack[0], points)))
            {
                foreach (var p in points)
                {
                    writer.Write(p);
                }
            }
        }

        [Fact]
        public void A_project_whose_sect_tracks_have_no_design_elements_lists_its_sections()
        {
            var project = Path.Combine(_folder, "ProjA", "ScanAnalysis");
            Directory.CreateDirectory(project);
            WriteSection(Path.Combine(project, "a.sect"), 50);
            WriteSection(Path.Combine(project, "b.sect"), 120);
            // This overwrites the empty FolderPC the constructor wrote, so the panel finds ProjA.
            _main.Registry.WriteKeyString("FolderPC", _folder);

            WithPanel(panel =>
            {
                // An empty error label means both files were read without error.
                Assert.Equal("", panel.Controls.Find("labelError", true).Single().Text);
                // One list item per .sect file, so two.
                Assert.Equal(2, ((ListView)panel.Controls.Find("listViewProfiles0", true).Single()).Items.Count);
            });
        }

        [Fact]
        public void Showing_a_profile_again_keeps_one_scanner_marker_in_its_section()
        {
            var project = Path.Combine(_folder, "ProjA", "ScanAnalysis");
            Directory.CreateDirectory(project);
            WriteSection(Path.Combine(project, "a.sect"), 50);
            _main.Registry.WriteKeyString("FolderPC", _folder);
            // The constructor's field initialiser.
            _main.AvoidClosing = new Form1.CloseHandling(false);

            WithPanel(panel =>
            {
                var list = (ListView)panel.Controls.Find("listViewProfiles0", true).Single();
                // The list keeps a selection only once its window exists.
                Assert.NotEqual(IntPtr.Zero, list.Handle);
                list.Items[0].Selected = true;
                var show = typeof(AnalysisDataPanel).GetMethod("listViewProfiles0_Click", BindingFlags.Instance | BindingFlags.NonPublic);
                // The handler is run twice on the same selection; the marker count after the first
                // run is the baseline.
                show.Invoke(panel, new object[] { list, null });
                var section = (ClassSection)Field(panel, "section");
                var markers = section.ObjectList.Count(o => o.Id == "Scannerpos");
                show.Invoke(panel, new object[] { list, null });

                Assert.True(markers > 0);
                // The same count after the second run means the scanner markers were replaced, not
                // added again.
                Assert.Equal(markers, section.ObjectList.Count(o => o.Id == "Scannerpos"));
            });
        }

        [Fact]
        public void A_project_whose_section_cannot_be_read_shows_why()
        {
            var project = Path.Combine(_folder, "ProjA", "ScanAnalysis");
            Directory.CreateDirectory(project);
            // The file exists, but its content is not a section.
            File.WriteAllText(Path.Combine(project, "a.sect"), "no section");
            _main.Registry.WriteKeyString("FolderPC", _folder);

            WithPanel(panel => Assert.NotEqual("", panel.Controls.Find("labelError", true).Single().Text));
        }

        [Fact]
        public void The_DXF_editor_keeps_the_clearance_profile_a_set_has_from_the_folder_default()
        {
            WithPanel(panel =>
            {
                var profile = Path.Combine(ProgramFolder, "ClearanceProfiles", "Clearance_1435.dxf");
                Assert.Equal(profile, panel.Parameters.DxfList[0].ClearanceProfile);
                var type = new TreeNode("Dxf") { Tag = AnalysisDataPanel.EvaluationType.Dxf };
                // The set gets a Clone of the parameters, so the check below reads the set's own
                // copy.
                var set = new TreeNode("Dxf A") { Tag = panel.Parameters.Clone() };
                type.Nodes.Add(set);
                panel.TreeViewEvaluation.Nodes.Add(type);
                panel.TreeViewEvaluation.SelectedNode = set;

                // Modify parameters, then save the set unchanged.
                Click(panel, "toolStripItemModifyParameters_Click");
                // Confirms the DXF editor without changing anything.
                Click(Field(panel, "panelModifyDxfParameters1"), "buttonOk_Click");

                Assert.Equal(profile, ((AnalysisParameters)set.Tag).DxfList[0].ClearanceProfile);
            });
        }

        [Fact]
        public void A_rail_figure_chosen_in_the_settings_editor_is_kept_when_it_is_reopened_and_confirmed()
        {
            WithPanel(panel =>
            {
                var editor = (Control)Field(panel, "panelModifyCommonParameters1");
                panel.ToolStripItemModifyCommonParameters_Click(null, EventArgs.Empty);
                ((ComboBox)editor.Controls.Find("comboBoxRailFigures", true).Single()).SelectedIndex = 0;
                Click(editor, "buttonOk_Click");

                panel.ToolStripItemModifyCommonParameters_Click(null, EventArgs.Empty);
                Click(editor, "buttonOk_Click");

                Assert.Equal(Path.Combine(ProgramFolder, "RailFigures", "Rails_1435.dxf"), panel.Parameters.Common.RailFigure);
            });
        }
    }
}
