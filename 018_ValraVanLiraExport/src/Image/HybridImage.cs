/*
 * Rasterizes scan points onto a bitmap whose pixel grid spans a given world box. Each point is
 * coloured by whether it lies in any clearance polygon, and the polygon outlines are then drawn
 * over the points. The constructor allocates the bitmap and fills it. Draw reports progress in
 * whole percent and polls cancellation before each point; if cancelled, it returns without drawing
 * outlines or reporting 100. The static coordinate helpers give points and outline segments the
 * same world-to-pixel mapping.
 */
using System;
using System.Collections.Generic;
using ZalvaVia;
using SiGraphic;
using System.Drawing;

namespace ValraVan.LiraExport.Image
{
    class HybridImage
    {
        /// <summary>
        /// BackgroundColor is only read in the constructor, so a value assigned afterwards does not
        /// change the filled background.
        /// </summary>
        public Color BackgroundColor { get; set; }
        public Color PointColor { get; set; }
        public Color CollisionColor { get; set; }

        /// <summary>
        /// Width in pixels of the pen used for the profile outlines.
        /// </summary>
        public float PenWidth { get; set; }

        public Bitmap Image { get; private set; }

        internal HybridImage(int width, int height)
        {
            BackgroundColor = Color.Black;
            PointColor = Color.White;
            CollisionColor = Color.Red;
            PenWidth = 2f;
            Image = new Bitmap(width, height);

            var rect = new Rectangle(0, 0, width, height);
            using (var g = Graphics.FromImage(Image))
            using (var bgBrush = new SolidBrush(BackgroundColor))
                g.FillRectangle(bgBrush, rect);
        }

        /// <summary>Image width.</summary>
        internal int Width { get { return Image.Width; } }

        /// <summary>Image height.</summary>
        internal int Height { get { return Image.Height; } }

        /// <summary>Draw all rasterized points and the clearance profile.</summary>
        internal void Draw(List<PointXYZC> points, List<SiGeoPolyline> clearanceProfile, Bounds bounds, Action<int> progressCallback, Func<bool> cancellationCallback)
        {
            // Starting at 0 matches the initial callback, so 0 is not reported twice.
            int lastProgress = 0;
            progressCallback(0);
            int width = Width, height = Height;

            for (var i = 0; i < points.Count; i++)
            {
                if (cancellationCallback())
                    return;

                // Callbacks fire only when the whole percent changes. For example, with 250
                // points, i = 3 gives 300 / 250 = 1.
                var newProgress = (100 * i) / points.Count;
                if (newProgress != lastProgress)
                {
                    lastProgress = newProgress;
                    progressCallback(lastProgress);
                }

                var point = points[i];
                var imageX = X2ImageCoordinates(point.X, bounds, width);
                var imageY = Y2ImageCoordinates(point.Y, bounds, height);

                // The cheap pixel-range test runs first, so points off the image never reach the
                // polygon test. A later point on the same pixel overwrites an earlier one.
                if (!(imageX < 0 || imageX >= width || imageY < 0 || imageY >= height))
                {
                    var insidePolygon = PointInsidePolygons(new SiPoint(point.X, point.Y), clearanceProfile);
                    Image.SetPixel(imageX, imageY, insidePolygon ? CollisionColor : PointColor);
                }
            }

            // Outlines are drawn after all points, so they lie on top of any pixel they cross.
            using (var g = Graphics.FromImage(Image))
            using (var pen = new Pen(CollisionColor, PenWidth))
            {
                foreach (var poly in clearanceProfile)
                {
                    var points2 = poly.VertexList;
                    for (var i = 0; i < points2.Count - 1; i++)
                        DrawLine(points2[i], points2[i + 1], bounds, width, height, g, pen);

                    // Only closed polylines get the segment from the last vertex back to the
                    // first.
                    if (poly.IsClosed)
                        DrawLine(points2[points2.Count - 1], points2[0], bounds, width, height, g, pen);
                }
            }

            progressCallback(100);
        }

        /// <summary>Draw a line between two points.</summary>
        internal static void DrawLine(SiVertex v1, SiVertex v2, Bounds bounds, int width, int height, Graphics g, Pen pen)
        {
            int x1 = X2ImageCoordinates(v1.X, bounds, width);
            int y1 = Y2ImageCoordinates(v1.Y, bounds, height);
            int x2 = X2ImageCoordinates(v2.X, bounds, width);
            int y2 = Y2ImageCoordinates(v2.Y, bounds, height);

            g.DrawLine(pen, x1, y1, x2, y2);
        }

        /// <summary>Scale world coordinates to image coordinates.</summary>
        internal static int X2ImageCoordinates(double x, Bounds sourceRect, int targetWidth)
        {
            // The cast truncates toward zero. With DefaultBounds and 512 pixels, x = 0 gives 4.5 /
            // 9 * 511 = 255.5, which becomes column 255. An x slightly below MinX still lands in
            // column 0.
            return (int)((x - sourceRect.MinX) / sourceRect.Width * (targetWidth - 1.0));
        }

        /// <summary>Scale world coordinates to image coordinates.</summary>
        internal static int Y2ImageCoordinates(double y, Bounds sourceRect, int targetHeight)
        {
            // The y axis is flipped so that MaxY maps to row 0. With DefaultBounds and 512 pixels,
            // y = 7 gives row 0 and y = -2 gives row 511.
            return (int)((sourceRect.MaxY - y) / sourceRect.Height * (targetHeight - 1.0));
        }

        /// <summary>Check if the given point lies inside ANY polygon </summary>
        internal static bool PointInsidePolygons(SiPoint p, List<SiGeoPolyline> lines)
        {
            // Any non-negative PointInside result counts as inside, using a tolerance of 1e-10.
            // The first hit stops the search, and an empty list always gives false.
            foreach (var line in lines)
                if (line.PointInside(p, 1e-10) >= 0)
                    return true;
            return false;
        }
    }
}
