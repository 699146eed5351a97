/*
 * Finds which drawn object lies under the mouse and snaps the cursor to a point on it, in both
 * plan and 3D views. Every routine reports a miss by returning, or writing, a point whose X is
 * NaN. In plan views the mouse is converted by graf.OrgPointF and compared against pixdist scaled
 * by graf.PixelSizeX. In 3D views the object is projected to pixels and compared in pixels.
 * SnapOnGeometricObject is the entry point: it gives scan points priority, then collects one
 * candidate per visible object, then chooses among the nearest candidate, intersections of the
 * candidates, and the candidate's own snap mode, in that order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using SiGraphic;
using ZalvaVia;
using SiReferences;

namespace SiDraw
{
    public partial class UserGraphics : UserControl
    {
        #region DrawingOperators


        /// <summary>
        /// Tests only the one segment that polyur.GetSegmentAtPoint returns for the mouse point,
        /// not every segment. A zero bulge means the segment is straight and is tested as a line;
        /// any other bulge is tested as an arc. On a hit, selectedObject is the whole polyline. If
        /// no segment is found, the result has X = NaN and selectedObject stays null.
        /// </summary>
        ZalvaVia.SiPoint3d PickedOn2dPolyline(SiGeoPolyline polyur, Point e, int pixdist, ref SiGeoObject selectedObject)
        {
            selectedObject = null;

            PointF mouse = graf.OrgPointF(e);
            SiPoint mousePt = new SiPoint(mouse.X, mouse.Y);
            SiSegment seg = null;
            polyur.GetSegmentAtPoint(mousePt, out seg);
            if (seg != null)
            {
                if (seg.Bulge == 0)
                {
                    var lline = new SiGeoLine(seg.P1, seg.P2);
                    var p = PickedOn2dLine(lline, e, pixdist, ref selectedObject);
                    if (selectedObject != null)
                    {
                        selectedObject = polyur; // return whole polyline, not the single segment.

                    }
                    return p;
                }
                else
                {
                    var arc = new SiGeoArc(seg.P1, seg.Bulge, seg.P2);
                    var p = PickedOnArc(arc, e, pixdist, ref selectedObject);
                    if (selectedObject != null)
                    {
                        selectedObject = polyur; // return whole polyline, not the single segment.

                    }
                    return p;
                }

            }
            return new SiPoint3d(double.NaN, 0, 0);
        }

        /// <summary>
        /// The tolerance is pixdist screen pixels turned into drawing units. For example, pixdist 5
        /// and PixelSizeX 0.02 give 0.1 units. On a hit it returns the nearest point on the line
        /// with Z = 0; on a miss it returns X = NaN.
        /// </summary>
        ZalvaVia.SiPoint3d PickedOn2dLine(SiGeoLine line, Point e, int pixdist, ref SiGeoObject selectedObject)
        {
            selectedObject = null;
            PointF mouse = graf.OrgPointF(e);
            SiPoint mousePt = new SiPoint(mouse.X, mouse.Y);
            SiPoint snapPoint = new SiPoint();
            double realPixel = pixdist * graf.PixelSizeX;
            if (line.NearestPoint(mousePt, ref snapPoint) < realPixel)
            {
                selectedObject = line;
                SiPoint p = new SiPoint(snapPoint.X, snapPoint.Y);
                return new SiPoint3d(p.X, p.Y, 0);
            }
            return new SiPoint3d(double.NaN, 0, 0);
        }
        /// <summary>
        /// Works the same way as PickedOn2dLine, but uses the arc's NearestPoint. The returned
        /// point is always flat, with Z = 0.
        /// </summary>
        SiPoint3d PickedOnArc(SiGeoArc ar, Point e, int pixdist, ref SiGeoObject selectedObject)
        {
            selectedObject = null;
            PointF mouse = graf.OrgPointF(e);
            SiPoint mousePt = new SiPoint(mouse.X, mouse.Y);
            SiPoint snapPoint = new SiPoint();
            double realPixel = pixdist * graf.PixelSizeX;
            if (ar.NearestPoint(mousePt, ref snapPoint) < realPixel)
            {
                selectedObject = ar;
                SiPoint p = new SiPoint(snapPoint.X, snapPoint.Y);
                return new SiPoint3d(p.X, p.Y, 0);
            }
            return new SiPoint3d(double.NaN, 0, 0);
        }

        /// <summary>
        /// Tests against the text's rectangle as a polyline. A non-negative PointInside result
        /// counts as a hit, so clicking anywhere on the text selects it. A mouse that is outside
        /// but within the pixel tolerance of the rectangle's edge also selects it. Both cases
        /// return the mouse position itself rather than a point on the rectangle.
        /// </summary>
        SiPoint3d PickedOnText(SiGeoText txt, Point e, int pixdist, ref SiGeoObject selectedObject)
        {
            selectedObject = null;
            PointF mouse = graf.OrgPointF(e);
            SiPoint mousePt = new SiPoint(mouse.X, mouse.Y);
            SiPoint snapPoint = new SiPoint();
            SiGeoPolyline rect = txt.Rectangle();
            double realPixel = pixdist * graf.PixelSizeX;
            if (rect.PointInside(mousePt, SiBase.MPrec) >= 0)
            {
                selectedObject = txt;
                return new SiPoint3d(mousePt.X, mousePt.Y, 0);
            }
            if (rect.NearestPoint(mousePt, ref snapPoint) < realPixel)
            {
                selectedObject = txt;
                return new SiPoint3d(mousePt.X, mousePt.Y, 0);
            }

            return new SiPoint3d(double.NaN, 0, 0);
        }

        /// <summary>
        /// Every vertex is given the single elevation polyur.Z. The segments are then tested in
        /// order as 3D lines. The first segment within tolerance wins, even if a later segment lies
        /// closer to the mouse.
        /// </summary>
        SiPoint3d PickedOn3dPolyline(SiGeoPolyline polyur, Point e, int dist, ref SiGeoObject selectedObject)
        {
            selectedObject = null;
            int imax = polyur.NumVerts - 1;
            // A closed polyline gets one more segment, which runs from the last vertex back to the
            // start.
            if (polyur.IsClosed)
            {
                imax++;
            }
            for (int i = 0; i < imax; i++)
            {
                SiPoint3d temp1 = new SiPoint3d(polyur.Point(i).X, polyur.Point(i).Y, polyur.Z);
                SiPoint3d temp2 = new SiPoint3d(polyur.Point(i + 1).X, polyur.Point(i + 1).Y, polyur.Z);
                SiGeoLine3d line = new SiGeoLine3d(temp1, temp2);
                SiGeoObject so = null;
                SiPoint3d p = PickedOn3dLine(line, e, dist, ref so);
                if (!double.IsNaN(p.X))
                {
                    selectedObject = polyur;
                    return p;
                }

            }
            return new SiPoint3d(double.NaN, 0, 0);
        }

        /// <summary>
        /// Works in screen pixels rather than drawing units. Both endpoints are projected through
        /// graf, and the mouse pixel is compared directly against pixdist with no PixelSizeX
        /// scaling, so a distance exactly equal to pixdist still counts as a hit.
        /// </summary>
        SiPoint3d PickedOn3dLine(SiGeoLine3d line, Point e, int pixdist, ref SiGeoObject selectedObject)
        {
            selectedObject = null;

            // project into viewport

            PointXYZCList pl = new PointXYZCList();
            pl.Add(new PointXYZC(line.P1.Xf, line.P1.Yf, line.P1.Zf));
            pl.Add(new PointXYZC(line.P2.Xf, line.P2.Yf, line.P2.Zf));

            Point[] pa = graf.TransformPointXYZCListPArr(pl, true);

            SiGeoLine lineP = new SiGeoLine(pa[0].X, pa[0].Y, pa[1].X, pa[1].Y); // projected line in pixels

            SiPoint np = new SiPoint();
            SiPoint mouse = new SiPoint(e.X, e.Y);

            if (lineP.NearestPoint(mouse, ref np) <= pixdist)
            {
                selectedObject = line;
                // The fraction along the projected line is reused as the fraction along the 3D
                // line. For example, a projected length of 200 px with the nearest point 50 px
                // from P1 gives 0.25. With P1 (0,0,0) and P2 (8,4,2), that yields (2,1,0.5).
                double pix = lineP.P1.DistanceTo(np) / lineP.Length;

                SiPoint3d p1 = line.P1;
                SiPoint3d p2 = line.P2;
                SiPoint3d m = new SiPoint3d(p1.X + pix * (p2.X - p1.X), p1.Y + pix * (p2.Y - p1.Y),
                    p1.Z + pix * (p2.Z - p1.Z));

                return m;

            }


            return new SiPoint3d(double.NaN, 0, 0);
        }

        /// <summary>
        /// Writes its result into snapPoint and mode; X = NaN and mode None mean no snap. The bits
        /// of snapActive decide which kinds of snap are allowed. A scan-point hit in a visible
        /// point cloud returns straight away, so it takes priority over all drawn geometry.
        /// </summary>
        private void SnapOnGeometricObject(Point e, int pixdist, ref SiPoint3d snapPoint, ref ClassSnapControl.SnapMode mode)
        {
            SiGeoObjectList selectGeoDatabase = new SiGeoObjectList();
            List<SiPoint3d> distList = new List<SiPoint3d>();
            List<int> typeList = new List<int>();
            SiGeoObject selectedObject = null;
            snapPoint.X = double.NaN;
            mode = ClassSnapControl.SnapMode.None;
            if ((snapActive & (int)ClassSnapControl.SnapMode.ScanPoint) > 0)
            {
                PointXYZC sp = new PointXYZC(float.NaN, 0, 0, Color.Empty);
                if (layerPointsXYZC != null && layerPointsXYZC.IsOn)
                {
                    PickedOnPointInCloud(e, pixdist, ref sp);
                }

                if (!float.IsNaN(sp.X))
                {
                    mode = ClassSnapControl.SnapMode.ScanPoint;
                    snapPoint = new SiPoint3d(sp.X, sp.Y, sp.Z);
                    return;
                }
            }


            // Each visible object can add at most one candidate. The three lists stay
            // index-aligned: distList holds the snap point, selectGeoDatabase holds the object,
            // and typeList holds the mode. Objects on layers that are missing or switched off are
            // skipped.
            foreach (SiGeoObject go in geoDatabase)
            {
                SiLayer l = layerList.GetByName(go.Layer);
                if (l != null && l.IsOn)
                {
                    // Resets the miss marker before each object, so that a hit left over from the
                    // previous object is not read as a hit on this one.
                    snapPoint.X = double.NaN;
                    if (go.GeoType == SiGeoObject.ObjType.GeoPolyline)
                    {
                        SnapOnPolyline((SiGeoPolyline)go, e, pixdist, ref snapPoint, ref mode, ref selectedObject); // will check 2d or 3d.
                        if (!double.IsNaN(snapPoint.X))
                        {
                            distList.Add(snapPoint.Clone());
                            selectGeoDatabase.Add(selectedObject);
                            typeList.Add((int)mode);
                        }

                    }
                    else if (go.GeoType == SiGeoObject.ObjType.GeoCircle || go.GeoType == SiGeoObject.ObjType.GeoArc)
                    {
                        // Circles and arcs are snapped as a temporary polyline. The original
                        // circle or arc is then recorded as the selected object, so the
                        // intersection step below can use its own segments.
                        var po = new SiGeoPolyline(go);
                        SnapOnPolyline(po, e, pixdist, ref snapPoint, ref mode, ref selectedObject); // will check 2d or 3d.

                        if (!double.IsNaN(snapPoint.X))
                        {
                            selectedObject = go;
                            distList.Add(snapPoint.Clone());
                            selectGeoDatabase.Add(selectedObject);
                            typeList.Add((int)mode);
                        }
                    }
                    else if (go.GeoType == SiGeoObject.ObjType.GeoLine)
                    {
                        SnapOnLine((SiGeoLine)go, e, pixdist, ref snapPoint, ref mode, ref selectedObject); // will check 2d or 3d.
                        if (!double.IsNaN(snapPoint.X))
                        {
                            distList.Add(snapPoint.Clone());
                            selectGeoDatabase.Add(selectedObject);
                            typeList.Add((int)mode);
                        }
                    }
                    else if (go.GeoType == SiGeoObject.ObjType.GeoPoint)
                    {
                        SiGeoPoint tp = (SiGeoPoint)go;
                        // A point object becomes a line of zero length whose second end is moved
                        // one pixel width along X. The line therefore has a length, and its ends
                        // lie on the point. The hit is recorded with mode Sending, whatever mode
                        // SnapOnLine reported.
                        SiGeoLine l1 = new SiGeoLine(tp, tp);
                        l1.P2.X = l1.P2.X + graf.PixelSizeX;
                        SnapOnLine(l1, e, pixdist, ref snapPoint, ref mode, ref selectedObject); // will check 2d or 3d.
                        if (!double.IsNaN(snapPoint.X))
                        {
                            selectedObject = go;
                            distList.Add(snapPoint.Clone());
                            selectGeoDatabase.Add(selectedObject);
                            typeList.Add((int)ClassSnapControl.SnapMode.Sending);
                        }
                    }
                    else if (go.GeoType == SiGeoObject.ObjType.GeoDimension)
                    {
                        SnapOnLine(((SiGeoDimension)go).Line, e, pixdist, ref snapPoint, ref mode, ref selectedObject); // will check 2d or 3d
                        if (!double.IsNaN(snapPoint.X))
                        {
                            selectedObject = go;
                            distList.Add(snapPoint.Clone());
                            selectGeoDatabase.Add(selectedObject);
                            typeList.Add((int)mode);
                        }
                    }
                    else if (go.GeoType == SiGeoObject.ObjType.GeoImage)
                    {
                        // An image is snapped on its destination rectangle, which is built from
                        // the current pixel sizes.
                        SiGeoPolyline p = ((SiGeoImage)go).DestRect(graf.PixelSizeX, graf.PixelSizeY);
                        SnapOnPolyline(p, e, pixdist, ref snapPoint, ref mode, ref selectedObject); // will check 2d or 3d.
                        if (!double.IsNaN(snapPoint.X))
                        {
                            selectedObject = go;
                            distList.Add(snapPoint.Clone());
                            selectGeoDatabase.Add(selectedObject);
                            typeList.Add((int)mode);
                        }

                    }
                }

            }
            if (selectGeoDatabase.Count > 0)
            {
                // Only the candidate nearest to the mouse takes part in the decisions below; the
                // other candidates are used only for intersections.
                int n = NearestSet(e, distList);
                if (n < 0)
                {
                    mode = ClassSnapControl.SnapMode.None;
                    return;
                }
                // When the nearest candidate's mode, masked by snapActive, equals EndPoint, the
                // endpoint wins at once, before any intersection is checked.
                if (((int)(typeList[n]) & snapActive) == (int)ClassSnapControl.SnapMode.EndPoint)  // alwas closest.
                {
                    mode = (ClassSnapControl.SnapMode)typeList[n];
                    snapPoint = distList[n].Clone();
                    return;
                }
                if ((snapActive & (int)ClassSnapControl.SnapMode.Intersection) > 0)  // check possible intersections
                {
                    // Gathers the segments of every candidate object. Lines, arcs, polylines,
                    // circles and dimension lines contribute. Points and images add nothing, so
                    // they never form intersections.
                    List<SiSegment> segl = new List<SiSegment>();
                    foreach (var go in selectGeoDatabase)
                    {
                        if (go.GeoType == SiGeoObject.ObjType.GeoLine)
                        {
                            segl.Add(((SiGeoLine)go).Segment());
                        }
                        else if (go.GeoType == SiGeoObject.ObjType.GeoArc)
                        {
                            segl.Add(((SiGeoArc)go).Segment());
                        }
                        else if (go.GeoType == SiGeoObject.ObjType.GeoPolyline)
                        {
                            segl.AddRange(((SiGeoPolyline)go).SegmentList());
                        }
                        else if (go.GeoType == SiGeoObject.ObjType.GeoCircle)
                        {
                            segl.AddRange(((SiGeoCircle)go).SegmentList());
                        }
                        else if (go.GeoType == SiGeoObject.ObjType.GeoDimension)
                        {
                            SiGeoLine l = ((SiGeoDimension)go).Line;
                            segl.Add(l.Segment());
                        }

                    }
                    SiPoint ip1 = new SiPoint();
                    SiPoint ip2 = new SiPoint();
                    SiPointList interP = new SiPointList();
                    // Each unordered pair of segments is tested once, with no extension, so only
                    // crossings inside both segments count. A pair can give two points, as when a
                    // line cuts an arc. For example, 3 segments give the pairs (0,1), (0,2) and
                    // (1,2).
                    for (int s1 = 0; s1 < segl.Count - 1; s1++)
                    {
                        for (int s2 = s1 + 1; s2 < segl.Count; s2++)
                        {
                            int intersectionCount = segl[s1].IntersectWithSegment(segl[s2], ZalvaVia.SiGeoObject.ConstIntersect.ExtendNone, ref ip1, ref ip2);
                            if (intersectionCount > 0)
                            {
                                interP.Add(ip1.Clone());
                            }
                            if (intersectionCount > 1)
                            {
                                interP.Add(ip2.Clone());
                            }
                        }
                    }

                    if (interP.Count > 0)
                    {
                        // Merges intersection points that lie within SiBase.MPrec of each other,
                        // so that a shared vertex counts once.
                        interP.Purge(SiReferences.SiBase.MPrec);
                        PointF mouse = graf.OrgPointF(e);
                        SiPoint mousePt = new SiPoint(mouse.X, mouse.Y);
                        mode = ClassSnapControl.SnapMode.Intersection;
                        SiPoint nearestIntersection = interP[interP.NearestPointIx(mousePt)].Clone();
                        // An intersection is accepted within four times the pick tolerance, which
                        // makes it easier to catch than the pick itself. For example, pixdist 5
                        // and PixelSizeX 0.02 give 0.4 units. The result is flat, with Z = 0.
                        double realPixel = 4 * pixdist * graf.PixelSizeX;
                        if (mousePt.DistanceTo(nearestIntersection) < realPixel)
                        {
                            snapPoint = new SiPoint3d(nearestIntersection.X, nearestIntersection.Y, 0);
                            return;
                        }

                    }
                }
                // If no intersection was taken, the nearest candidate is used, provided its mode
                // is enabled in snapActive. Otherwise the final lines clear the point and the mode.
                if (((int)(typeList[n]) & snapActive) > 0)  // no intersections, take previuos nearest choice.
                {
                    mode = (ClassSnapControl.SnapMode)typeList[n];
                    snapPoint = distList[n].Clone();
                    return;
                }




            }


            snapPoint = new SiPoint3d(double.NaN, 0, 0);
            mode = ClassSnapControl.SnapMode.None;
        }
        /// <summary>
        /// A linear search for the point with the smallest DistanceTo from the mouse in drawing
        /// units. It returns -1 for an empty list, and also when every distance is 1e10 or more.
        /// </summary>
        private int NearestSet(Point e, List<SiPoint3d> pList)
        {
            PointF mouse = graf.OrgPointF(e);
            SiPoint mousePt = new SiPoint(mouse.X, mouse.Y);
            double nd = 1e10;
            int ni = -1;
            for (int i = 0; i < pList.Count; i++)
            {
                double d = mousePt.DistanceTo(pList[i]);
                if (d < nd)
                {
                    nd = d;
                    ni = i;
                }

            }
            return ni;
        }

        /// <summary>
        /// graf.ViewNormal selects the plan method; any other view uses the projected 3D method.
        /// </summary>
        private void SnapOnPolyline(SiGeoPolyline polyur, Point e, int pixdist, ref SiPoint3d snapPoint, ref ClassSnapControl.SnapMode mode, ref SiGeoObject selectedObject)
        {
            if (graf.ViewNormal)
            {
                SnapOn2dPolyline(polyur, e, pixdist, ref snapPoint, ref mode, ref selectedObject);
            }
            else
            {
                SnapOn3dPolyline(polyur, e, pixdist, ref snapPoint, ref mode, ref selectedObject);
            }
        }

        /// <summary>
        /// In 3D views the 2D line is converted to a SiGeoLine3d. On a hit, the original 2D line is
        /// still reported, so callers can cast selectedObject back to SiGeoLine.
        /// </summary>
        private void SnapOnLine(SiGeoLine lineur, Point e, int pixdist, ref SiPoint3d snapPoint, ref ClassSnapControl.SnapMode mode, ref SiGeoObject selectedObject)
        {
            if (graf.ViewNormal)
            {
                SnapOn2dLine(lineur, e, pixdist, ref snapPoint, ref mode, ref selectedObject);
            }
            else
            {
                SiGeoLine3d lineur3d = new SiGeoLine3d(lineur);
                selectedObject = null;
                SnapOn3dLine(lineur3d, e, pixdist, ref snapPoint, ref mode, ref selectedObject);
                if (selectedObject!=null)
                {
                    selectedObject = lineur;
                }
            }
        }


        /// <summary>
        /// As in PickedOn2dPolyline, only the segment under the mouse is snapped. The line or arc
        /// snap chooses the mode, and the whole polyline is reported as selected. When that segment
        /// is missed, the outputs keep the miss values set here.
        /// </summary>
        private void SnapOn2dPolyline(SiGeoPolyline polyur, Point e, int pixdist, ref SiPoint3d snapPoint, ref ClassSnapControl.SnapMode mode, ref SiGeoObject selectedObject)
        {
            selectedObject = null;

            snapPoint.X = double.NaN;
            mode = ClassSnapControl.SnapMode.None;
            PointF mouse = graf.OrgPointF(e);
            SiPoint mousePt = new SiPoint(mouse.X, mouse.Y);
            SiSegment seg = null;
            polyur.GetSegmentAtPoint(mousePt, out seg);
            if (seg != null)
            {
                if (seg.Bulge == 0) // straight line
                {
                    var lline = new SiGeoLine(seg.P1, seg.P2);
                    SnapOn2dLine(lline, e, pixdist, ref snapPoint, ref mode, ref selectedObject);
                    if (selectedObject != null)
                    {
                        selectedObject = polyur;
                        return;
                    }
                }
                else
                {
                    var arc = new SiGeoArc(seg.P1, seg.Bulge, seg.P2);
                    SnapOnArc(arc, e, pixdist, ref snapPoint, ref mode, ref selectedObject);
                    if (selectedObject != null)
                    {
                        selectedObject = polyur;
                    }
                }

            }

        }

        /// <summary>
        /// The line must first lie within realPixel. The special points are then caught within
        /// tpixel, which is four times wider. They are tried in this order: endpoints,
        /// perpendicular foot from the last picked point, midpoint, and finally the plain nearest
        /// point. Each test returns as soon as it matches, so the order sets the priority.
        /// </summary>
        private void SnapOn2dLine(SiGeoLine line, Point e, int pixdist, ref SiPoint3d snapPoint, ref ClassSnapControl.SnapMode mode, ref SiGeoObject selectedObject)
        {
            selectedObject = null;
            snapPoint.X = double.NaN;
            mode = ClassSnapControl.SnapMode.None;
            PointF mouse = graf.OrgPointF(e);
            SiPoint mousePt = new SiPoint(mouse.X, mouse.Y);
            SiPoint snapPt = new SiPoint();
            SiPoint tPoint = new SiPoint();
            double realPixel = pixdist * graf.PixelSizeX;
            double tpixel = 4 * pixdist * graf.PixelSizeX;
            if (line.NearestPoint(mousePt, ref snapPt) < realPixel)
            {
                selectedObject = line;
                SiPoint p = new SiPoint(snapPt.X, snapPt.Y);
                SiPoint lm = new SiPoint((line.P1.X + line.P2.X) / 2d, (line.P1.Y + line.P2.Y) / 2d);

                double d1 = p.DistanceTo(line.P1);
                double d2 = p.DistanceTo(line.P2);
                double dm = p.DistanceTo(lm);

                // An endpoint wins only if it is strictly closer than both the other endpoint and
                // the midpoint, and within tpixel. For example, on the line (0,0)-(10,0) with
                // tpixel 0.4, a nearest point of (0.3,0) gives d1 0.3, d2 9.7 and dm 4.7, so the
                // result is (0,0). When the distances tie, as on a line of zero length, neither
                // endpoint branch is taken.
                if (d1 < d2 && d1 < dm && d1 < tpixel)
                {
                    snapPoint = new SiPoint3d(line.P1.X, line.P1.Y, 0); ;
                    mode = ClassSnapControl.SnapMode.EndPoint;
                    return;
                }
                else if (d2 < d1 && d2 < dm && d2 < tpixel)
                {
                    snapPoint = new SiPoint3d(line.P2.X, line.P2.Y, 0); ;
                    mode = ClassSnapControl.SnapMode.EndPoint;
                    return;
                }

                // The perpendicular foot is the point on the line nearest the last picked point.
                // It is used only when it lies near the cursor and the last picked point lies more
                // than tpixel from the line. That second condition stops a point that is already
                // on the line from snapping to itself.
                if (lastGetPointPoint != null && !double.IsNaN(lastGetPointPoint.X))
                {
                    line.NearestPoint(lastGetPointPoint, ref tPoint);
                    if (p.DistanceTo(tPoint) < tpixel && lastGetPointPoint.DistanceTo(tPoint) > tpixel)
                    {
                        snapPoint = new SiPoint3d(tPoint.X, tPoint.Y, 0); ;
                        mode = ClassSnapControl.SnapMode.PerpendTo;
                        return;
                    }
                }


                if (dm < tpixel)
                {
                    snapPoint = new SiPoint3d(lm.X, lm.Y, 0); ;
                    mode = ClassSnapControl.SnapMode.MidPoint;
                    return;
                }
                // The nearest point is built with the two-argument constructor, unlike the other
                // results, which set Z = 0 explicitly.
                snapPoint = new SiPoint3d(snapPt.X, snapPt.Y); ;
                mode = ClassSnapControl.SnapMode.Nearest;

            }
        }


        /// <summary>
        /// Uses the same tolerances as SnapOn2dLine and adds tangent and centre snaps. The order
        /// is: centre under the mouse, tangent from the last picked point, endpoints, perpendicular
        /// foot, midpoint, centre again, and then the nearest point.
        /// </summary>
        private void SnapOnArc(SiGeoArc ar, Point e, int pixdist, ref SiPoint3d snapPoint, ref ClassSnapControl.SnapMode mode, ref SiGeoObject selectedObject)
        {
            selectedObject = null;
            snapPoint.X = double.NaN;
            mode = ClassSnapControl.SnapMode.None;
            PointF mouse = graf.OrgPointF(e);
            SiPoint mousePt = new SiPoint(mouse.X, mouse.Y);
            SiPoint snapPoint1 = new SiPoint();
            SiPoint tPoint = new SiPoint();
            SiPoint tp1 = new SiPoint();
            SiPoint tp2 = new SiPoint();
            double realPixel = pixdist * graf.PixelSizeX;
            double tpixel = 4 * pixdist * graf.PixelSizeX;

            // The centre is tested first, against the narrow tolerance, and the method returns
            // before selectedObject is set.
            if (ar.Center.DistanceTo(mousePt) < realPixel)
            {
                snapPoint = new SiPoint3d(ar.Center.X, ar.Center.Y, 0);
                mode = ClassSnapControl.SnapMode.Center;
                return;
            }

            if (ar.NearestPoint(mousePt, ref snapPoint1) < realPixel)
            {
                selectedObject = ar;
                SiPoint p = new SiPoint(snapPoint1.X, snapPoint1.Y);

                if (lastGetPointPoint != null && !double.IsNaN(lastGetPointPoint.X))
                {
                    // Tangent point from previous point
                    double dist = ar.Center.DistanceTo(lastGetPointPoint); // should be > radius.
                    // For a tangent from an outside point at distance d, the tangent points lie at
                    // acos(r/d) on either side of the centre-to-point direction. For example, r 3
                    // and d 6 give acos(0.5), which is 60 degrees. When d is less than r, Acos
                    // returns NaN, every comparison below is false, and no tangent is snapped.
                    double acosr = Math.Acos(ar.Radius / dist);
                    double lineangle = ar.Center.AngleTo(lastGetPointPoint);
                    tp1 = new SiPoint(ar.Center);
                    tp2 = new SiPoint(ar.Center);
                    tp1.Polar(lineangle + acosr, ar.Radius);
                    tp2.Polar(lineangle - acosr, ar.Radius);
                    double d3 = p.DistanceTo(tp1);
                    double d4 = p.DistanceTo(tp2);
                    // A tangent point is taken only near the cursor, and only if the last picked
                    // point is not itself within tpixel of it.
                    if (d3 < tpixel && lastGetPointPoint.DistanceTo(tp1) > tpixel)
                    {
                        snapPoint = new SiPoint3d(tp1.X, tp1.Y, 0); ;
                        mode = ClassSnapControl.SnapMode.Tangent;
                        return;
                    }
                    else if (d4 < tpixel && lastGetPointPoint.DistanceTo(tp2) > tpixel)
                    {
                        snapPoint = new SiPoint3d(tp2.X, tp2.Y, 0); ;
                        mode = ClassSnapControl.SnapMode.Tangent;
                        return;
                    }

                }

                // Endpoints and midpoint use the same strict test as for lines, with ar.PMid as
                // the midpoint.
                SiPoint pm = new SiPoint(ar.PMid);
                double d1 = p.DistanceTo(ar.P1);
                double d2 = p.DistanceTo(ar.P2);
                double dm = p.DistanceTo(pm);

                if (d1 < d2 && d1 < dm && d1 < tpixel)
                {
                    snapPoint = new SiPoint3d(ar.P1.X, ar.P1.Y, 0); ;
                    mode = ClassSnapControl.SnapMode.EndPoint;
                    return;
                }
                else if (d2 < d1 && d2 < dm && d2 < tpixel)
                {
                    snapPoint = new SiPoint3d(ar.P2.X, ar.P2.Y, 0); ;
                    mode = ClassSnapControl.SnapMode.EndPoint;
                    return;
                }

                if (lastGetPointPoint != null && !double.IsNaN(lastGetPointPoint.X))
                {
                    ar.NearestPoint(lastGetPointPoint, ref tPoint);
                    if (p.DistanceTo(tPoint) < tpixel && lastGetPointPoint.DistanceTo(tPoint) > tpixel)
                    {
                        snapPoint = new SiPoint3d(tPoint.X, tPoint.Y, 0); ;
                        mode = ClassSnapControl.SnapMode.PerpendTo;
                        return;
                    }
                }

                if (dm < tpixel)
                {
                    snapPoint = new SiPoint3d(pm.X, pm.Y, 0); ;
                    mode = ClassSnapControl.SnapMode.MidPoint;
                    return;
                }
                // A cursor between one and two tpixel from the arc's midpoint snaps to the centre.
                // For example, with tpixel 0.4, a distance of 0.6 gives the centre.
                if (dm < 2d * tpixel)
                {
                    snapPoint = new SiPoint3d(ar.Center.X, ar.Center.Y, 0); ;
                    mode = ClassSnapControl.SnapMode.Center;
                    return;
                }

                snapPoint = new SiPoint3d(snapPoint1.X, snapPoint1.Y); ;
                mode = ClassSnapControl.SnapMode.Nearest;

            }

        }

        /// <summary>
        /// Every vertex is given the elevation polyur.Z, and the segments are tried in order. The
        /// first segment that SnapOn3dLine accepts decides the snap point and mode, and the whole
        /// polyline is reported as selected.
        /// </summary>
        private void SnapOn3dPolyline(SiGeoPolyline polyur, Point e, int dist, ref SiPoint3d snapPoint, ref ClassSnapControl.SnapMode mode, ref SiGeoObject selectedObject)
        {
            selectedObject = null;
            snapPoint.X = double.NaN;
            mode = ClassSnapControl.SnapMode.None;
            int imax = polyur.NumVerts - 1;
            if (polyur.IsClosed)
            {
                imax++;
            }
            for (int i = 0; i < imax; i++)
            {
                SiPoint3d temp1 = new SiPoint3d(polyur.Point(i).X, polyur.Point(i).Y, polyur.Z);
                SiPoint3d temp2 = new SiPoint3d(polyur.Point(i + 1).X, polyur.Point(i + 1).Y, polyur.Z);
                SiGeoLine3d line = new SiGeoLine3d(temp1, temp2);
                SiGeoObject so = null;
                SnapOn3dLine(line, e, dist, ref snapPoint, ref mode, ref so);
                if (!double.IsNaN(snapPoint.X))
                {
                    selectedObject = polyur;
                    return;
                }

            }


        }

        /// <summary>
        /// Projects the line to pixels and tests the mouse as PickedOn3dLine does. A hit is then
        /// always moved to P1, P2 or the 3D midpoint, whichever is closest to the interpolated
        /// point. No tpixel limit applies, so a 3D line never yields Nearest, PerpendTo or Tangent.
        /// </summary>
        private void SnapOn3dLine(SiGeoLine3d line, Point e, int pixdist, ref SiPoint3d snapPoint, ref ClassSnapControl.SnapMode mode, ref SiGeoObject selectedObject)
        {
            selectedObject = null;
            snapPoint.X = double.NaN;
            mode = ClassSnapControl.SnapMode.None;

            // project into viewport

            PointXYZCList pl = new PointXYZCList();
            pl.Add(new PointXYZC(line.P1.Xf, line.P1.Yf, line.P1.Zf));
            pl.Add(new PointXYZC(line.P2.Xf, line.P2.Yf, line.P2.Zf));

            Point[] pa = graf.TransformPointXYZCListPArr(pl, true);

            SiGeoLine lineP = new SiGeoLine(pa[0].X, pa[0].Y, pa[1].X, pa[1].Y); // projected line in pixels

            SiPoint np = new SiPoint();
            SiPoint mouse = new SiPoint(e.X, e.Y);

            if (lineP.NearestPoint(mouse, ref np) <= pixdist)
            {
                selectedObject = line;
                double pix = lineP.P1.DistanceTo(np) / lineP.Length;

                SiPoint3d p1 = line.P1;
                SiPoint3d p2 = line.P2;
                SiPoint3d m = new SiPoint3d(p1.X + pix * (p2.X - p1.X), p1.Y + pix * (p2.Y - p1.Y),
                    p1.Z + pix * (p2.Z - p1.Z));


                SiPoint3d mp = new SiPoint3d((p1.X + p2.X) / 2d, (p1.Y + p2.Y) / 2, (p1.Z + p2.Z) / 2d);
                double d1 = m.DistanceTo(p1);
                double d2 = m.DistanceTo(p2);
                double dm = m.DistanceTo(mp);

                // Ties go to the midpoint. For example, with P1 (0,0,0) and P2 (8,0,0), an
                // interpolated point at (2,0,0) is 2 from both P1 and the midpoint (4,0,0), so the
                // midpoint is chosen.
                if (d1 < d2 && d1 < dm)
                {
                    snapPoint = p1;
                    mode = ClassSnapControl.SnapMode.EndPoint;
                }
                else if (d2 < d1 && d2 < dm)
                {
                    snapPoint = p2;
                    mode = ClassSnapControl.SnapMode.EndPoint;
                }
                else
                {
                    snapPoint = mp;
                    mode = ClassSnapControl.SnapMode.MidPoint;
                }

            }

        }
        #endregion

    }
}
