/*
 * A raster image placed in a drawing. It holds a bitmap, an insertion point that is the frame's
 * lower-left corner, a frame width and height, a scale factor, an alignment mode and a rotation
 * angle. Moves and scales act on the insertion point and frame size, while Rotate only adds to the
 * Rotation angle. SrcRect works out where the image sits inside the frame for the current
 * alignment, given the drawing size of one pixel in x and y. DestRect clips that rectangle to the
 * frame. Both return closed four-corner polylines ordered lower left, lower right, upper right,
 * upper left.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Linq;

namespace ZalvaVia
{
    [Serializable]
    public class SiGeoImage : SiGeoObject
    {
        string name;
        Bitmap bitmap;
        /// <summary>
        /// width and height are the frame size in drawing units, starting at 0. The default
        /// alignment is Stretched, for which SrcRect returns the frame itself.
        /// </summary>
        double width;
        double height;
        SiPoint insertionPoint = new SiPoint(0, 0);
        double scaleFactor = 1;
        AlignmentType alignment = AlignmentType.Stretched;

        /// <summary>
        /// Width* modes fill the frame width and keep the aspect ratio, and Height* modes do the
        /// same with the height. MatchedLeftBottom fits whichever side limits first. Centered and
        /// the four corner modes use the natural pixel size times scaleFactor.
        /// </summary>
        public enum AlignmentType
        {
            Centered, LeftBottom, LeftTop, RightBottom, RightTop, Stretched,
            WidthCentered, WidthBottom, WidthTop, HeightCentered, HeightLeft, HeightRight,
            MatchedLeftBottom,
            LowerLeft = LeftBottom, Bottom_Left = LeftBottom
        }

        /// <summary>
        /// Leaves name null, the bitmap null, and width and height at 0.
        /// </summary>
        public SiGeoImage() : base(SiGeoObject.ObjType.IMAGE)
        {
            bitmap = null;
        }
        /// <summary>
        /// Loads the bitmap from the file and takes its name from the file name without folder or
        /// extension; for example, "img/plan.png" gives "plan". The frame size stays 0 until Width
        /// and Height are set.
        /// </summary>
        public SiGeoImage(string pathname) : base(SiGeoObject.ObjType.IMAGE)
        {
            name = Path.GetFileNameWithoutExtension(pathname);
            bitmap = new Bitmap(pathname);
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public Bitmap Bitmap
        {
            get { return bitmap; }
            set { bitmap = value; }
        }

        public SiPoint InsertionPoint
        {
            get { return insertionPoint; }
            set { insertionPoint = value; }
        }
        public double Width
        {
            get { return width; }
            set { width = value; }
        }

        public double Height
        {
            get { return height; }
            set { height = value; }
        }

        public double ScaleFactor
        {
            get { return scaleFactor; }
            set { scaleFactor = value; }
        }

        public AlignmentType Alignment
        {
            set { alignment = value; }
            get { return alignment; }
        }

        /// <summary>
        /// Angle summed by Rotate; neither SrcRect nor DestRect uses it.
        /// </summary>
        public double Rotation { get; private set; }

        /// <summary>
        /// Only the insertion point shifts; the frame size is unchanged.
        /// </summary>
        public override SiGeoObject Move(double dx, double dy)
        {
            insertionPoint.Move(dx,dy);
            return this;
        }

        public override SiGeoObject Move(SiPoint from, SiPoint to)
        {
            Move(to.X - from.X, to.Y - from.Y);
            return this;
        }

        public override SiGeoObject Polar(double rad, double dist)
        {
            insertionPoint.Polar(rad,dist);
            return this;
        }

        /// <summary>
        /// Accepts only a null centre or the origin; any other centre throws NotSupportedException
        /// carrying the point's text. The insertion point is not moved, so rotation exists only as
        /// the accumulated angle.
        /// </summary>
        public override SiGeoObject Rotate(SiPoint p, double rad)
        {
            if (p != null)
            {
                if (p.X != 0 || p.Y != 0)
                {
                    throw new System.NotSupportedException(p.ToString());
                }
            }
            Rotation += rad;
            return this;
        }

        /// <summary>
        /// Scales the insertion point about psc and the frame size by fact; scaleFactor itself is
        /// unchanged, so the natural-size modes in SrcRect keep their size.
        /// </summary>
        public override SiGeoObject Scale(SiPoint psc, double fact)
        {
            insertionPoint.Scale(psc, fact);
            width *= fact;
            height *= fact;
            return this;
        }

        /// <summary>
        /// Non-uniform form: the x factor applies to width and the y factor to height.
        /// </summary>
        public override SiGeoObject Scale(SiPoint psc, double xfact, double yfact)
        {
            insertionPoint.Scale(psc, xfact, yfact);
            width *= xfact;
            height *= yfact;
            return this;
        }
        public override SiGeoObject Clone()
        {
            return new SiGeoImage(this);
        }
        /// <summary>
        /// The copy refers to the same Bitmap instance, so disposing or drawing on it affects both
        /// images.
        /// </summary>
        private SiGeoImage(SiGeoImage im) : base(SiGeoObject.ObjType.IMAGE)
        {
            name = im.name;
            insertionPoint = new SiPoint(im.insertionPoint);
            width = im.width;
            height = im.height;
            scaleFactor = im.scaleFactor;
            alignment = im.alignment;
            Rotation = im.Rotation;
            bitmap = im.Bitmap;
        }

        public SiGeoPolyline SrcRect(double pixelSizeX, double pixelSizeY)
        {
            // pa to pd are the frame corners. p1 to p4 start as copies of them and are replaced
            // below according to the alignment.
            SiPoint pa = new SiPoint(insertionPoint);                           // links unten
            SiPoint pb = new SiPoint(insertionPoint.X + width, insertionPoint.Y);   // rechts unten
            SiPoint pc = new SiPoint(insertionPoint.X + width, insertionPoint.Y + height);   // rechts oben
            SiPoint pd = new SiPoint(insertionPoint.X, insertionPoint.Y + height);  // links oben
            SiPoint p1 = new SiPoint(pa);
            SiPoint p2 = new SiPoint(pb);
            SiPoint p3 = new SiPoint(pc);
            SiPoint p4 = new SiPoint(pd);
            SiGeoPolyline pl = new SiGeoPolyline() { IsClosed = true };
            if (alignment != AlignmentType.Stretched)
            {
                if (alignment == AlignmentType.WidthBottom || alignment == AlignmentType.WidthCentered || alignment == AlignmentType.WidthTop)
                {
                    // Width modes: fak makes the image width equal the frame width, and sh is the
                    // resulting image height. For example, a 200x100 px bitmap with pixel size 1
                    // in a frame 50 wide gives fak 0.25 and sh 25. sh may exceed the frame height;
                    // that is only clipped in DestRect.
                    double sx = pixelSizeX * bitmap.Width;
                    double fak = width / sx;
                    double sy = pixelSizeY * bitmap.Height;
                    double sh = fak * sy;
                    if (alignment == AlignmentType.WidthBottom)
                    {
                        p3 = new SiPoint(pc.X, pa.Y + sh);      // rechts oben
                        p4 = new SiPoint(pd.X, pa.Y + sh);      // links oben
                    }
                    else if (alignment == AlignmentType.WidthCentered)
                    {
                        // WidthCentered centres the image height on the frame's mid-height, so
                        // equal parts lie above and below the middle.
                        p1 = new SiPoint(pa.X, ((pa.Y + pd.Y) / 2d) - sh / 2);      // links unten
                        p2 = new SiPoint(pb.X, ((pa.Y + pd.Y) / 2d) - sh / 2);      // rechts unten
                        p3 = new SiPoint(pc.X, ((pa.Y + pd.Y) / 2d) + sh / 2);      // rechts oben
                        p4 = new SiPoint(pd.X, ((pa.Y + pd.Y) / 2d) + sh / 2);      // links oben
                    }
                    else if (alignment == AlignmentType.WidthTop)
                    {
                        // WidthTop keeps the frame's top edge and places the bottom at pd.Y - sh.
                        p1 = new SiPoint(pa.X, pd.Y - sh);      // links unten
                        p2 = new SiPoint(pb.X, pc.Y - sh);      // rechts unten
                    }
                }
                else if (alignment == AlignmentType.HeightLeft || alignment == AlignmentType.HeightCentered || alignment == AlignmentType.HeightRight)
                {
                    // Height modes mirror the width case. For example, a 200x100 px bitmap with
                    // pixel size 1 and a frame 40 high gives fak 0.4 and an image width sw of 80,
                    // which can be wider than the frame.
                    double sy = pixelSizeY * bitmap.Height;
                    double fak = height / sy;
                    double sx = pixelSizeX * bitmap.Width;
                    double sw = fak * sx;
                    if (alignment == AlignmentType.HeightLeft)
                    {
                        p2 = new SiPoint(pa.X + sw, pb.Y);      // rechts unten
                        p3 = new SiPoint(pa.X + sw, pc.Y);      // rechts oben
                    }
                    else if (alignment == AlignmentType.HeightCentered)
                    {
                        p1 = new SiPoint(((pa.X + pb.X) / 2d) - sw / 2, pa.Y);      // links unten
                        p2 = new SiPoint(((pa.X + pb.X) / 2d) + sw / 2, pb.Y);      // rechts unten
                        p3 = new SiPoint(((pa.X + pb.X) / 2d) + sw / 2, pc.Y);      // rechts oben
                        p4 = new SiPoint(((pa.X + pb.X) / 2d) - sw / 2, pd.Y);      // links oben
                    }
                    else if (alignment == AlignmentType.HeightRight)
                    {
                        p1 = new SiPoint(pb.X - sw, pa.Y);      // links unten
                        p4 = new SiPoint(pb.X - sw, pd.Y);      // links oben
                    }
                }
                else if (alignment == AlignmentType.MatchedLeftBottom)
                {
                    // MatchedLeftBottom uses the smaller factor so the whole image fits inside the
                    // frame, anchored at the lower left. For example, a 50x40 frame and a 200x100
                    // px bitmap give fakx 0.25 and faky 0.4, so fakx wins and the image becomes
                    // 50x25.
                    double sx = pixelSizeX * bitmap.Width;
                    double fakx = width / sx;
                    double sy = pixelSizeY * bitmap.Height;
                    double faky = height / sy;
                    if (fakx < faky)
                    {
                        double fak = fakx;
                        double sh = fak * sy;
                        p3 = new SiPoint(pc.X, pa.Y + sh);      // rechts oben
                        p4 = new SiPoint(pd.X, pa.Y + sh);      // links oben
                    }
                    else
                    {
                        double fak = faky;
                        double sw = fak * sx;
                        p2 = new SiPoint(pa.X + sw, pb.Y);      // rechts unten
                        p3 = new SiPoint(pa.X + sw, pc.Y);      // rechts oben
                    }
                }
                else
                {
                    // The remaining modes ignore the frame size for the image size: natural pixels
                    // times pixel size times scaleFactor. For example, 200x100 px at pixel size
                    // 0.5 and scale 2 gives 200x100 units. The image is then anchored at the frame
                    // centre or at the named frame corner.
                    double sx = pixelSizeX * bitmap.Width * scaleFactor;
                    double sy = pixelSizeY * bitmap.Height * scaleFactor;

                    if (alignment == AlignmentType.Centered)
                    {
                        SiPoint mitte = new SiPoint(insertionPoint.X + width / 2, insertionPoint.Y + height / 2);
                        p1 = new SiPoint(mitte.X - sx / 2, mitte.Y - sy / 2);
                        p2 = new SiPoint(mitte.X + sx / 2, mitte.Y - sy / 2);
                        p3 = new SiPoint(mitte.X + sx / 2, mitte.Y + sy / 2);
                        p4 = new SiPoint(mitte.X - sx / 2, mitte.Y + sy / 2);
                    }

                    if (alignment == AlignmentType.LeftBottom)
                    {
                        p1 = new SiPoint(pa.X, pa.Y);                 // links unten
                        p2 = new SiPoint(pa.X + sx, pa.Y);            // rechts unten
                        p3 = new SiPoint(pa.X + sx, pa.Y + sy);       // rechts oben
                        p4 = new SiPoint(pa.X, pa.Y + sy);            // links oben
                    }

                    if (alignment == AlignmentType.RightBottom)
                    {
                        p1 = new SiPoint(pb.X - sx, pb.Y);
                        p2 = new SiPoint(pb.X, pb.Y);
                        p3 = new SiPoint(pb.X, pb.Y + sy);
                        p4 = new SiPoint(pb.X - sx, pb.Y + sy);
                    }

                    if (alignment == AlignmentType.RightTop)
                    {
                        p1 = new SiPoint(pc.X - sx, pc.Y - sy);
                        p2 = new SiPoint(pc.X, pc.Y - sy);
                        p3 = new SiPoint(pc.X, pc.Y);
                        p4 = new SiPoint(pc.X - sx, pc.Y);
                    }

                    if (alignment == AlignmentType.LeftTop)
                    {
                        p1 = new SiPoint(pd.X, pd.Y - sy);
                        p2 = new SiPoint(pd.X + sx, pd.Y - sy);
                        p3 = new SiPoint(pd.X + sx, pd.Y);
                        p4 = new SiPoint(pd.X, pd.Y);
                    }
                }
            }
            // This corner order is what DestRect relies on when it reads Point(0) to Point(3).
            pl.Add(p1);
            pl.Add(p2);
            pl.Add(p3);
            pl.Add(p4);
            return pl;
        }

        /// <summary>
        /// gilt bei nur skalierung, usprung unten links
        /// </summary>
        /// <param name="pixelSizeX">pixel in x-Richtung</param>
        /// <param name="pixelSizeY">pixel in y-Richtung</param>
        /// <returns>Polyline</returns>
        public SiGeoPolyline DestRect(double pixelSizeX, double pixelSizeY)
        {
            // Clips SrcRect's rectangle to the frame corner by corner, taking the inner value on
            // each side. For example, a 50x40 frame at the origin with a HeightLeft image 80 wide
            // yields 0..50 by 0..40, while a rectangle already inside the frame comes back
            // unchanged.
            SiPoint pa = new SiPoint(insertionPoint);                           // links unten
            SiPoint pb = new SiPoint(insertionPoint.X + width, insertionPoint.Y);   // rechts unten
            SiPoint pc = new SiPoint(insertionPoint.X + width, insertionPoint.Y + height);   // rechts oben
            SiPoint pd = new SiPoint(insertionPoint.X, insertionPoint.Y + height);  // links oben
            SiGeoPolyline srcpoly = SrcRect(pixelSizeX, pixelSizeY);
            SiGeoPolyline pl = new SiGeoPolyline() { IsClosed = true };
            pl.Add(new SiPoint(Math.Max(pa.X, srcpoly.Point(0).X), Math.Max(pa.Y, srcpoly.Point(0).Y)));
            pl.Add(new SiPoint(Math.Min(pb.X, srcpoly.Point(1).X), Math.Max(pb.Y, srcpoly.Point(1).Y)));
            pl.Add(new SiPoint(Math.Min(pc.X, srcpoly.Point(2).X), Math.Min(pc.Y, srcpoly.Point(2).Y)));
            pl.Add(new SiPoint(Math.Max(pd.X, srcpoly.Point(3).X), Math.Min(pd.Y, srcpoly.Point(3).Y)));
            return pl;
        }

        /// <summary>
        /// Formats with invariant number info, so decimals always print with a dot. For example:
        /// 'plan' w50 h40 (200x100), or (null) in place of the pixel size when there is no bitmap.
        /// </summary>
        public override string ToString()
        {
            if (Bitmap != null)
            {
                return string.Format(System.Globalization.NumberFormatInfo.InvariantInfo,
                    "'{0}' w{1} h{2} ({3}x{4})"
                    , Name, Width, Height, bitmap.Width, bitmap.Height);
            }
            else
            {
                return string.Format(System.Globalization.NumberFormatInfo.InvariantInfo,
                    "'{0}' w{1} h{2} (null)"
                    , Name, Width, Height);
            }
        }
    }
}
