/*
 * Checks the UserGraphics drawing control from outside, using its public members and, through
 * reflection, its non-public ExecuteDehn method and nested DrawingBinder type. The two control
 * tests call Display.Ensure first and then do their work inside a thread-pool task with a
 * two-minute timeout. Each control test builds its own 400×300 control through CreateControl. One
 * test extends a polyline toward boundary lines. Another saves a drawing to a temporary .wdf file
 * and opens it in a second control. The third serialises a SaveClassDrawing with BinaryFormatter
 * and expects reading it back through the binder to throw.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading.Tasks;
using SiGraphic;
using Xunit;
using ZalvaVia;

namespace SiDraw.Tests
{
    public class DrawingFileTests
    {
        /// <summary>
        /// Builds a fresh control for each use, so GeoDatabase, LayerList and Graf state never
        /// carries from one control to the next; Init is given an empty point list before the
        /// control is used.
        /// </summary>
        private static UserGraphics CreateControl()
        {
            var control = new UserGraphics { Size = new Size(400, 300) };
            control.Init(new PointXYZCList());
            return control;
        }

        [Fact(Timeout = 120000)]
        public async Task ExtendPolyline_PickedNearItsStart_MovesTheFirstVertexEvenWithABoundaryBeyondTheEnd()
        {
            Display.Ensure();
            await Task.Run(() =>
            {
                var control = CreateControl();
                // The pixel size is set before the pick; the expected outcome treats the pick at
                // (1, 0) as near the start vertex (0, 0), not the end vertex (10, 0).
                control.Graf.PixelSizeX = 0.1;
                var poly = new SiGeoPolyline();
                poly.VertexList.Add(new SiVertex(new SiPoint(0, 0)));
                poly.VertexList.Add(new SiVertex(new SiPoint(10, 0)));
                // One boundary lies at x = -2 before the start and one at x = 20 beyond the end.
                // The assertions expect vertex 0 to move from 0 to -2 while vertex 1 stays at 10,
                // so the far boundary must not be used.
                var boundaries = new SiGeoObjectList { new SiGeoLine(-2, -5, -2, 5), new SiGeoLine(20, -5, 20, 5) };

                // ExecuteDehn is reached by reflection and takes the boundaries, the polyline to
                // extend and the pick point, in that order; any exception it throws arrives
                // wrapped in a TargetInvocationException.
                typeof(UserGraphics).GetMethod("ExecuteDehn", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(control, new object[] { boundaries, poly, new SiPoint(1, 0) });

                // The trailing 9 is the number of decimal places compared, so rounding noise below
                // 1e-9 passes.
                Assert.Equal(-2.0, poly.Point(0).X, 9);
                Assert.Equal(10.0, poly.Point(1).X, 9);
            });
        }

        [Fact(Timeout = 120000)]
        public async Task SaveDrawing_ThenOpenDrawing_RestoresObjectsLayersAndView()
        {
            Display.Ensure();
            // A random file name under the temp folder keeps runs from overwriting each other's
            // drawing.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".wdf");
            await Task.Run(() =>
            {
                var source = CreateControl();
                source.LayerList.Add(new SiLayer("Profile", Color.Red));
                var line = new SiGeoLine(0, 0, 3, 4) { Layer = "Profile" };
                source.GeoDatabase.Add(line);
                var circle = new SiGeoCircle(new SiPoint(1, 2), 0.5) { Layer = "Profile" };
                source.GeoDatabase.Add(circle);
                // This view setting is saved with the drawing and checked on the reopened control
                // as 0.02.
                source.Graf.PixelSizeX = 0.02;
                source.SaveDrawing(file);

                // A separate control reads the file, so every value checked below must have come
                // through the file.
                var target = CreateControl();
                target.OpenDrawing(file);

                // The order is kept: the line is expected at index 0 and the circle at index 1.
                Assert.Equal(2, target.GeoDatabase.Count);
                var readLine = Assert.IsType<SiGeoLine>(target.GeoDatabase[0]);
                // The line (0, 0)–(3, 4) has length sqrt(9 + 16) = 5, so a length of 5 shows both
                // endpoints were read back.
                Assert.Equal(5.0, readLine.Length, 9);
                Assert.Equal("Profile", readLine.Layer);
                Assert.Equal(0.5, Assert.IsType<SiGeoCircle>(target.GeoDatabase[1]).Radius, 9);
                Assert.NotNull(target.LayerList.GetByName("Profile"));
                Assert.Equal(0.02, target.Graf.PixelSizeX, 9);
            });
        }

        [Fact]
        public void DrawingBinder_OfAFileNamingATypeNoDrawingHolds_RefusesIt()
        {
            // objList holds a layer list, a PointF, two doubles and a StringBuilder; the
            // StringBuilder is the type the binder is expected to refuse.
            var drawing = new SaveClassDrawing { objList = new System.Collections.Generic.List<object> { new SiLayerList(), new PointF(1, 2), 0.1, 0.1, new StringBuilder("note") } };
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, drawing);
            // The stream is rewound so Deserialize reads from the first byte written.
            stream.Position = 0;
            // DrawingBinder is a non-public nested type, created through its parameterless
            // constructor.
            var binder = (SerializationBinder)Activator.CreateInstance(typeof(UserGraphics).GetNestedType("DrawingBinder", BindingFlags.NonPublic));

            Assert.Throws<SerializationException>(() => new BinaryFormatter { Binder = binder }.Deserialize(stream));
        }
    }
}
