/*
 * Drives GraphControl the way its tool strip and mouse handlers do, on a section read from a
 * three-point .clr in a temporary folder for each test. Each test hands the section to the view
 * through a tree node tagged with it. It then checks the effect on the section itself: point
 * colours, the added point list, the number of objects per layer, and undo. Window builds the
 * closed rectangles used as selection windows and outlines.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Veldemex.Units;
using Xunit;
using ZalvaVia;

namespace ValraVan.Tests
{
    /// <summary>
    /// The interactive jobs of the graph view, called as its tool strip and mouse handlers call
    /// them, on the test run's UI thread.
    /// </summary>
    public class GraphControlTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public GraphControlTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// The section has station 10, rails at ±0.7175, local coordinates, and points (-1.5,
        /// 0.25), (0, 4.5) and (1.2, 0.3).
        /// </summary>
        private ClassSection ReadSection()
        {
            var file = Path.Combine(_folder, "p.clr");
            File.WriteAllLines(file, new[] { "[HEADER]", "Station=10", "LeftRail=-0.7175", "RightRail=0.7175", "[SCAN]", "-1.5;0.25;100", "0;4.5;100", "1.2;0.3;100" });
            var parameters = new AnalysisParameters(1);
            parameters.Common.CoordSystem = CoordinateSystems.Local;
            var section = new ClassSection(new UnitManager(), parameters);
            section.ReadClrFile(file, 0);
            return section;
        }

        private static SiGeoPolyline Window(double x1, double y1, double x2, double y2)
        {
            // Corners run (x1,y1), (x2,y1), (x2,y2), (x1,y2), and IsClosed joins the last corner
            // back to the first.
            var window = new SiGeoPolyline().Add(x1, y1).Add(x2, y1).Add(x2, y2).Add(x1, y2);
            window.IsClosed = true;
            return window;
        }

        [Fact]
        public void Points_in_a_window_are_deactivated_and_reactivated_and_clicked_points_are_added()
        {
            UiThread.Run(() =>
            {
                using (var view = new GraphControl())
                {
                    var section = ReadSection();
                    var common = section.Parameters.Common;
                    view.SetSectionToGraf(new TreeNode(section.Name) { Tag = section });
                    var points = section.OrgFullPliste;

                    // The window x -2..0.5, y 0..5 holds (-1.5, 0.25) and (0, 4.5) but not (1.2,
                    // 0.3), so only the first two take the deactivated colour.
                    view.DeactivatePoints(Window(-2, 0, 0.5, 5));
                    Assert.Equal(new[] { common.ColorDeactivated, common.ColorDeactivated, common.LayerPoints.Color }, points.Take(3).Select(p => p.C));

                    // The window x -0.5..0.5, y 4..5 holds only (0, 4.5), which gets the points
                    // layer colour back, while (-1.5, 0.25) stays deactivated.
                    view.ReactivatePoints(Window(-0.5, 4, 0.5, 5));
                    Assert.Equal(new[] { common.ColorDeactivated, common.LayerPoints.Color, common.LayerPoints.Color }, points.Take(3).Select(p => p.C));

                    var count = points.Count;
                    // Before EnableAddPoints(true) a click adds nothing. After it, the point is
                    // appended to OrgFullPliste and recorded in AddedPliste, with X kept as a
                    // float.
                    view.AddPoint(new SiPoint(0.5, 2));
                    Assert.Equal(count, points.Count);
                    view.EnableAddPoints(true);
                    view.AddPoint(new SiPoint(0.5, 2));
                    Assert.Equal(count + 1, points.Count);
                    Assert.Equal(0.5f, Assert.Single(section.AddedPliste).X);
                }
            });
        }

        [Fact]
        public void Automatic_dimensions_and_the_area_of_interest_reach_the_section_and_are_undone_and_redone()
        {
            UiThread.Run(() =>
            {
                using (var view = new GraphControl())
                {
                    var section = ReadSection();
                    var common = section.Parameters.Common;
                    // A clearance rectangle and an open wall around it give the automatic
                    // dimensions something to measure. The test only requires that at least one
                    // dimension results.
                    var clearance = Window(-1.6, 0, 1.6, 4.5);
                    clearance.Layer = common.LayerClearance.Name;
                    section.ObjectList.Add(clearance);
                    var wall = new SiGeoPolyline().Add(-2.5, 0).Add(-2.5, 5).Add(2.5, 5).Add(2.5, 0);
                    wall.Layer = common.LayerPolylineStraight.Name;
                    section.ObjectList.Add(wall);
                    view.SetSectionToGraf(new TreeNode(section.Name) { Tag = section });
                    Func<string, int> onLayer = layer => section.ObjectList.SelectObjectsOfLayer(layer).Count;

                    view.SetAreaOfInterest(Window(-3, -1, 3, 6));
                    // The area of interest lands as one object on its own layer.
                    Assert.Equal(1, onLayer(common.LayerAreaOfInterest.Name));

                    view.AddAutoDimensions(GraphControl.MyMode.DimAutoConstHorizontal);
                    var dimensions = onLayer(common.LayerDimensions.Name);
                    Assert.True(dimensions > 0);

                    // Undo removes only the dimensions and leaves the area of interest, so the two
                    // are separate steps. Redo restores the same number of dimensions.
                    view.Undo();
                    Assert.Equal(0, onLayer(common.LayerDimensions.Name));
                    Assert.Equal(1, onLayer(common.LayerAreaOfInterest.Name));
                    view.Redo();
                    Assert.Equal(dimensions, onLayer(common.LayerDimensions.Name));

                    view.EraseDimensions();
                    Assert.Equal(0, onLayer(common.LayerDimensions.Name));
                    // Erasing the dimensions is itself recorded for undo.
                    Assert.True(view.UndoEnabled);
                }
            });
        }

        [Fact]
        public void A_line_drawn_in_the_view_lands_on_the_current_layer_of_the_section()
        {
            UiThread.Run(() =>
            {
                using (var view = new GraphControl())
                {
                    var section = ReadSection();
                    var layer = section.Parameters.Common.LayerPolylineStraight.Name;
                    // The section's current layer is the layer the new line must land on.
                    section.LayerList.CurrentLayer = section.LayerList.GetByName(layer);
                    view.SetSectionToGraf(new TreeNode(section.Name) { Tag = section });

                    // Line from the origin to a point typed on the drawing's command line.
                    view.UserGraphics.CmdLine(new SiPoint(0, 0));
                    // The command box is found by its control name, and its private KeyDown
                    // handler is invoked through reflection with Return, as a key press would. The
                    // text 1,2 gives the end point of the line.
                    var command = view.UserGraphics.Controls.Find("textBoxCommand", true).Single();
                    command.Text = "1,2";
                    typeof(SiDraw.UserGraphics).GetMethod("textBoxCommand_KeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(view.UserGraphics, new object[] { command, new KeyEventArgs(Keys.Return) });

                    // Last() picks the newest line among the section's objects.
                    Assert.Equal(layer, section.ObjectList.OfType<SiGeoLine>().Last().Layer);
                }
            });
        }
    }
}
