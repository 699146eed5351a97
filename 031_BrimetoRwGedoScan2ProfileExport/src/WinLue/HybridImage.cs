/*
 * Renders a 512×512 bitmap of scan points seen across the track, with lateral position on x and
 * height on y. Create builds the instance and Draw plots each point as one pixel: red if it lies
 * inside the clearance polygon, white otherwise. Draw then draws the profile edges in red on top.
 * The bitmap is handed to the caller, who owns it. Coordinates are mapped from a fixed window of
 * −4.5 to 4.5 laterally and −2 to 7 in height.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Collections.Concurrent;
using System.Drawing.Imaging;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.GedoScan2.DB.Models;

namespace Brimeto.Rw.GedoScan2.Profile.Export.WinLue
{
  public class HybridImage
  {
    private const int HybridImageWidth = 512;
    private const int HybridImageHeight = 512;

    private static readonly Color HybridImageBackgroundColor = Color.Black;
    private static readonly Color HybridImagePointColor = Color.White;
    private static readonly Color HybridImageCollisionColor = Color.Red;
    private static readonly Color HybridImageClearanceColor = Color.Red;

    /// <summary>
    /// Both spans are 9, so the square window maps evenly onto the square image, with one pixel
    /// step equal to 9/511 ≈ 0.0176.
    /// </summary>
    private static readonly Bounds HybridImageBounds = new Bounds(-4.5, -2, 4.5, 7);

    /// <summary>
    /// Init setters let Create's object initializer override the defaults set by the constructor.
    /// </summary>
    private Color BackgroundColor { get; init; }
    private Color PointColor { get; init; }
    private Color CollisionColor { get; init; }
    private Color ClearanceColor { get; init; }
    private float PenWidth { get; }
        
    private readonly Bitmap image;
        
    public static Bitmap Create(ScanSectionPoint[] points, PolyLineAnnotation clearanceProfile)
    {
      if (points == null)
        throw new ArgumentNullException(nameof(points));
        
      // The initializer runs after the constructor has already filled the background, so the
      // BackgroundColor set here does not change that fill.
      var hybridImage = new HybridImage(HybridImageWidth, HybridImageHeight)
      {
        BackgroundColor = HybridImageBackgroundColor,
        CollisionColor = HybridImageCollisionColor,
        PointColor = HybridImagePointColor,
        ClearanceColor = HybridImageClearanceColor,
      };
            
      hybridImage.Draw(points, clearanceProfile, HybridImageBounds);
   
      return hybridImage.image;
    }
        
    private HybridImage(int width, int height)
    {
      BackgroundColor = HybridImageBackgroundColor;
      PointColor = HybridImagePointColor;
      CollisionColor = HybridImageCollisionColor;
      ClearanceColor = HybridImageClearanceColor;
      PenWidth = 2f;
  
      image = new Bitmap(width, height);
  
      var rect = new Rectangle(0, 0, width, height);
  
      using var graphics = Graphics.FromImage(image);
      using var brush = new SolidBrush(BackgroundColor);
      graphics.FillRectangle(brush, rect);
    }

    private int Width => image.Width;
    private int Height => image.Height;
    
    private void Draw(ScanSectionPoint[] points, PolyLineAnnotation clearanceProfile, Bounds bounds)
    {
      var width = Width;
      var height = Height;

      foreach (var point in points)
      {
        int x = X2ImageCoordinates(point.Lateral, bounds, width);
        int y = Y2ImageCoordinates(point.Height, bounds, height);
        
        // Points outside the image are dropped rather than clamped. The int cast truncates toward
        // zero, so x = −4.5005 maps to −0.03, becomes 0 and still lands in column 0.
        if (x >= 0 && x < width && y >= 0 && y < height)
        {
          // The inside test uses the point's lateral and height values, not pixel coordinates, so
          // it is unaffected by the rounding to pixels.
          var inside = PointInsidePolygon(new ScanSectionPoint(point.Lateral, point.Height, point.DeltaChainage, point.Reflection16), clearanceProfile);
          // When several points fall on one pixel, the last point drawn decides its colour.
          image.SetPixel(x, y, inside ? CollisionColor : PointColor);
        }
      }
        
      using var graphics = Graphics.FromImage(image);
      using var pen = new Pen(ClearanceColor, PenWidth);
      // Only consecutive points are joined, so the drawn outline closes only if the last point
      // repeats the first. PointInsidePolygon, by contrast, always treats the polygon as closed.
      for (int i = 0; i < clearanceProfile.PolyLineAnnotationPointPoints.Count - 1; i++)
      {
        var p1 = clearanceProfile.PolyLineAnnotationPointPoints.ElementAt(i);
        var p2 = clearanceProfile.PolyLineAnnotationPointPoints.ElementAt(i + 1);
        DrawLine(p1,p2, bounds, width, height, graphics, pen);
      }
    }
        
    private static void DrawLine(PolyLineAnnotationPoint p1, PolyLineAnnotationPoint p2, Bounds bounds, int width, int height, Graphics g, Pen pen)
    {
      int x1 = X2ImageCoordinates(p1.Coordinate.X, bounds, width);
      int y1 = Y2ImageCoordinates(p1.Coordinate.Y, bounds, height);
      int x2 = X2ImageCoordinates(p2.Coordinate.X, bounds, width);
      int y2 = Y2ImageCoordinates(p2.Coordinate.Y, bounds, height);

      g.DrawLine(pen, x1, y1, x2, y2);
    }

    private static int X2ImageCoordinates(double x, Bounds sourceRect, int targetWidth)
    {
      // Example: x = 0 gives (4.5/9)·511 = 255.5, truncated to 255; x = 4.5 gives 511, the last
      // column.
      return (int)(((x - sourceRect.MinX) / sourceRect.Width) * (targetWidth - 1));
    }

    private static int Y2ImageCoordinates(double y, Bounds sourceRect, int targetHeight)
    {
      // Height is flipped because image rows grow downwards: y = 7 gives row 0, y = −2 gives row
      // 511, and y = 0 gives (7/9)·511 ≈ 397.4, truncated to 397.
      return (int)(((sourceRect.MaxY - y) / sourceRect.Height) * (targetHeight - 1));
    }

    /// <summary>
    /// This method determines if a given point is inside a polygon.
    /// </summary>
    /// <param name="p">given point</param>
    /// <param name="poyLineAnnotation">polygon</param>
    /// <returns>true if point is inside polygon</returns>
    private static bool PointInsidePolygon(ScanSectionPoint p, PolyLineAnnotation poyLineAnnotation)
    {
      // Even–odd ray casting. For each edge (polygon[j], polygon[i]) that straddles the point's
      // height, the crossing x at that height is computed, and a crossing left of the point flips
      // the flag. An odd count means inside, and an empty polygon gives false.
      var polygon = poyLineAnnotation.PolyLineAnnotationPointPoints.ToArray();
      bool oddNodes = false;
      int j = polygon.Length - 1;
      for (int i = 0; i < polygon.Length; i++)
      {
        // The half-open test (< on one end, >= on the other) counts a vertex lying exactly at the
        // point's height only once. Horizontal edges never pass it, so the division below never
        // divides by zero.
        if ((polygon[i].Coordinate.Y < p.Height && polygon[j].Coordinate.Y >= p.Height) || (polygon[j].Coordinate.Y < p.Height && polygon[i].Coordinate.Y >= p.Height))
        {
          if (polygon[i].Coordinate.X + (p.Height - polygon[i].Coordinate.Y) / ((polygon[j].Coordinate.Y - polygon[i].Coordinate.Y)) * (polygon[j].Coordinate.X - polygon[i].Coordinate.X) < p.Lateral)
          {
            oddNodes = !oddNodes;
          }
        }
        // j trails i by one, and because it starts at the last vertex, the closing edge from last
        // to first is tested too.
        j = i;
      }
      return oddNodes;
    }
  }
}
