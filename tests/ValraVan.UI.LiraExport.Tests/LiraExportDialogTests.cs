/*
 * Drives the LIRA export dialog on the shared UI thread through UiThread.Run, each test in its own
 * temporary folder that the constructor creates and Dispose deletes with everything in it. Input
 * files are written into that folder by the File helper. The dialog is fed through InitializeData
 * and its panels. Private members are reached by reflection: the file-name properties,
 * UpdateHeader, the _export field and the settings panel's error provider. An assertion that fails
 * inside the action reaches the test because Run rethrows what the action threw, wrapped in a new
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SiGraphic;
using ValraVan.LiraExport.Enums;
using Xunit;
using ZalvaVia;

using ValraVan.Tests;

namespace ValraVan.UI.LiraExport.Tests
{
    public class LiraExportDialogTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder; the N
        /// format gives 32 hex digits without hyphens.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public LiraExportDialogTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // Deletes recursively, so every file the test wrote, export output included, goes with
            // the folder.
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Writes each argument as one line and returns the full path. This helper's name hides
        /// System.IO.File inside the class, which is why the body and the tests spell out
        /// System.IO.File.
        /// </summary>
        private string File(string name, params string[] lines)
        {
            var path = Path.Combine(_folder, name);
            System.IO.File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>
        /// The dialog as the user leaves it before OK: design track (a straight of 100 m heading
        /// east, then a clothoid to radius 200), a closed clearance outline, the LIRA header; the
        /// file names the OK button asks for are set directly.
        /// </summary>
        [Fact]
        public void A_section_is_exported_as_lue_text_and_hybrid_image()
        {
            // Only the axis path is kept. Assigning it to the panel finds track.hdt and track.udt
            // beside it by the shared base name.
            var axis = File("track.tdt", "0 0 0 0 0 0 0 0", "0 1000 2000 100 0 100 0 0", "100 1100 2000 100 2 50 0 200");
            File("track.hdt", "1", "0 100 0", "150 101.5 0");
            File("track.udt", "0 -0.75 0 0.75 0 0", "100 -0.75 0 0.75 0 0", "150 -0.75 0 0.75 0.1 0");
            // One closed LWPOLYLINE (flag 70 = 1) with four vertices on layer 0: a rectangle from
            // x −2 to 2 and y 0 to 5.
            var clearance = File("gc.dxf",
                "0", "SECTION", "2", "ENTITIES",
                "0", "LWPOLYLINE", "8", "0", "90", "4", "70", "1",
                "10", "-2", "20", "0", "10", "2", "20", "0", "10", "2", "20", "5", "10", "-2", "20", "5",
                "0", "ENDSEC", "0", "EOF");
            // Both targets share the stem export01, which the 2603 record must later contain.
            var lue = Path.Combine(_folder, "export01.lue");
            var image = Path.Combine(_folder, "export01.jpg");

            UiThread.Run(() =>
            {
                // The image is drawn by a BackgroundWorker, whose completion comes back
                // through this thread's message loop.
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                using (var dialog = new LiraExportDialog())
                {
                    // An open three-vertex outline and two points are passed directly as section
                    // data, separate from the clearance file.
                    var outline = new SiGeoPolyline();
                    outline.VertexList.Add(new SiVertex(new SiPoint(-1.7, 0.2)));
                    outline.VertexList.Add(new SiVertex(new SiPoint(-1.7, 4.5)));
                    outline.VertexList.Add(new SiVertex(new SiPoint(1.7, 4.5)));
                    var points = new List<PointXYZC> { new PointXYZC(-1.5f, 1f, 0, System.Drawing.Color.White), new PointXYZC(2.5f, 3f, 0, System.Drawing.Color.White) };
                    // Per the third test, the first two arguments are the station and the section
                    // thickness (NaN there marks it unknown).
                    dialog.InitializeData(new List<SiGeoPolyline> { outline }, points, 90, 0.5, 0, 1.435, null);
                    dialog.GedoTrackFilesPanel.HorizontalAlignmentFile = axis;
                    var settings = dialog.LiraExportSettingsPanel;
                    settings.DbNr = DbNr.Hamburg;
                    settings.Strecke = "6100";
                    settings.GleisNr = "1";
                    settings.KnaObjBz = "Hbf";
                    settings.KneObjBz = "Nord";
                    settings.BearbErst = "ab";
                    settings.BearbAkt = "cd";
                    dialog.ClearanceFilePanel.SelectedFilename = clearance;

                    // Polls for up to 30 seconds. DoEvents pumps messages so the image worker's
                    // completion can run on this thread, and Sleep keeps the loop from spinning.
                    // If time runs out, the assert below fails.
                    var watch = Stopwatch.StartNew();
                    while (!dialog.IsComplete && watch.Elapsed < TimeSpan.FromSeconds(30))
                    {
                        Application.DoEvents();
                        Thread.Sleep(20);
                    }

                    Assert.True(dialog.IsComplete);
                    typeof(LiraExportDialog).GetProperty("LueFilename").SetValue(dialog, lue);
                    typeof(LiraExportDialog).GetProperty("ImageFilename").SetValue(dialog, image);
                    typeof(LiraExportDialog).GetProperty("ImageFormat").SetValue(dialog, System.Drawing.Imaging.ImageFormat.Jpeg);
                    // Writes the .lue text and the image to the paths set by reflection. Both
                    // files are read after Run returns.
                    dialog.Export();
                }
            });

            var lines = System.IO.File.ReadAllLines(lue);
            Assert.NotEmpty(lines);
            // Header with route and start/end objects, image reference, mini track from the design
            // files, the section's outline.
            Assert.StartsWith("1003", lines[0]);
            Assert.Contains("6100", lines[0]);
            Assert.Contains("Hbf", lines[0]);
            // Records are told apart by their leading four digits: 2603 must name the image stem,
            // 3003 must carry radius 200 from the clothoid in track.tdt, and exactly three 4003
            // lines are expected.
            Assert.Contains(lines, l => l.StartsWith("2603") && l.Contains("export01"));
            Assert.Contains(lines, l => l.StartsWith("3003") && l.Contains("r=200"));
            Assert.Equal(3, lines.Count(l => l.StartsWith("4003")));
            Assert.True(new FileInfo(image).Length > 0);
        }

        [Fact]
        public void The_end_distance_advances_by_the_full_section_thickness_as_the_end_station_does()
        {
            UiThread.Run(() =>
            {
                using (var dialog = new LiraExportDialog())
                {
                    // No outline, no points, station 500 and thickness 0.5. Only the header
                    // settings below matter here.
                    dialog.InitializeData(new List<SiGeoPolyline>(), new List<PointXYZC>(), 500, 0.5, 0, 1.435, null);
                    var settings = dialog.LiraExportSettingsPanel;
                    settings.DbNr = DbNr.Hamburg;
                    settings.Strecke = "6100";
                    settings.GleisNr = "1";
                    settings.KnaObjBz = "Hbf";
                    settings.KneObjBz = "Nord";
                    settings.BearbErst = "ab";
                    settings.BearbAkt = "cd";
                    settings.KnEntfern = 120;
                    // UpdateHeader is private and is invoked by reflection to rebuild the header
                    // from the settings just entered.
                    typeof(LiraExportDialog).GetMethod("UpdateHeader", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog, null);

                    // The private _export field holds the export object whose extended header
                    // carries the computed end distance.
                    var export = (ValraVan.LiraExport.LueExport)typeof(LiraExportDialog).GetField("_export", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
                    // With station 500, thickness 0.5 and KnEntfern 120, KnEntfBis must come out
                    // as 121 to six decimal places.
                    Assert.Equal(121.0, export.HeaderExtended.KnEntfBis, 6);
                }
            });
        }

        /// <summary>
        /// As the WinLUE menu handler feeds the dialog for a .clr section (thickness unknown)
        /// before it shows it: the validation marks the empty required header fields, the
        /// kilometre is the mid station.
        /// </summary>
        [Fact]
        public void A_clr_section_without_files_shows_its_validation_errors_at_the_mid_station()
        {
            UiThread.Run(() =>
            {
                using (var dialog = new LiraExportDialog())
                {
                    dialog.InitializeData(new List<SiGeoPolyline>(), new List<PointXYZC>(), 1234.5, double.NaN, 0, 1.435, null);
                    dialog.ShowValidationErrors();

                    // No files and empty required fields, so the dialog must not report itself
                    // complete.
                    Assert.False(dialog.IsComplete);
                    var settings = dialog.LiraExportSettingsPanel;
                    // Station 1234.5 splits into the kilometre part 1.2 (1200) and the metre part
                    // 34.5.
                    Assert.Equal((1.2m, 34.5m), (settings.KmKilometer, settings.KmMeter));
                    // Reads a private field of the settings panel by name. It is used to get the
                    // ErrorProvider and the route text box whose error text it holds.
                    Func<string, object> field = name => settings.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(settings);
                    Assert.Equal("Eingabe erforderlich.", ((ErrorProvider)field("errorProvider")).GetError((Control)field("tbStrecke")));
                }
            });
        }
    }
}
