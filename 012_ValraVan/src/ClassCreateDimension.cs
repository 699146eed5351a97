/*
 * Builds dimension objects that measure the gap between a section's clearance outline and the
 * structure objects on the straight layer, either automatically for a chosen mode or for a point
 * the user picks. The constructor reads the layer, colors, spacing and angle settings from the
 * section once, and collects the clearance polyline, the closed area-of-interest polylines and the
 * straight-layer objects into fields that every later call reads. ExecuteAuto picks a measuring
 * method by mode. Each method finds candidate points on the structures, filters them with
 * RemoveNotDimensionablePoints and PointInsideAreaOfInterest, and passes the chosen pair to
 * DrawDimension. The results come back as new objects in a list or as a single object.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Security.Policy;
using Veldemex.Units;
using ZalvaVia;
using SiReferences;
using static ZalvaVia.LayerListItem;
using static ZalvaVia.SiGeoObject;
using static ValraVan.GraphControl.MyMode;

namespace ValraVan
{
    /// <summary>
    /// Captures one section's settings and geometry at construction, so every dimension method
    /// works against the same clearance outline, structures and areas.
    /// </summary>
    internal class ClassCreateDimension
    {
        /// <summary>
        /// Layer, line color and text color given to every dimension that DrawDimension creates.
        /// </summary>
        private readonly string _layerDim;
        private readonly Color _color;
        private readonly Color _colorText;

        /// <summary>
        /// Arrow block passed to every created dimension.
        /// </summary>
        private readonly SiBlock _dimensionArrow;
        /// <summary>
        /// Spacing between samples along the clearance outline in the constant-distance modes; the
        /// outline length divided by it gives the number of samples.
        /// </summary>
        private readonly double _constDist;
        /// <summary>
        /// Angular tolerance for skipping a sample whose tangent is already horizontal (horizontal
        /// mode) or vertical (vertical mode).
        /// </summary>
        private readonly double _constDistMinAngle;
        /// <summary>
        /// Distance from the origin to the radial center, laid off at the cant angle plus a right
        /// angle.
        /// </summary>
        private readonly double _radialHeight;
        /// <summary>
        /// Angle step between successive rays in radial mode.
        /// </summary>
        private readonly double _radialAngle;
        /// <summary>
        /// Cant of the section at index 0; it tilts the radial center away from the vertical.
        /// </summary>
        private readonly double _cantAngle;

        /// <summary>
        /// Formats the measured length into the dimension text.
        /// </summary>
        private readonly UnitManager _unitManager;

        /// <summary>
        /// Straight-layer objects of any geometry type; each method filters them to the polyline
        /// and polygon kinds it can measure.
        /// </summary>
        private readonly SiGeoObjectList _polyListStraight;
        /// <summary>
        /// First object of the clearance layer, set only if it is a polyline; when it is null,
        /// ExecuteAuto and DimensionManualPointNear produce nothing.
        /// </summary>
        private readonly SiGeoPolyline _polyClearance;
        /// <summary>
        /// Closed polylines of the area-of-interest layer; when the list is empty, every point
        /// counts as inside.
        /// </summary>
        public SiGeoObjectList listArea;

        /// <summary>
        /// Only the first entry of the DXF parameter list and the first clearance-layer object are
        /// used; any further entries are ignored.
        /// </summary>
        public ClassCreateDimension(ClassSection sect, SiBlock arrow, UnitManager um)
        {
            _layerDim = sect.Parameters.Common.LayerDimensions.Name;
            _color = sect.Parameters.Common.LayerDimensions.Color;
            _colorText = sect.Parameters.DxfList[0].ColorDimText;
            _constDist = sect.Parameters.DxfList[0].ConstDistance;
            _constDistMinAngle = sect.Parameters.DxfList[0].ConstDistanceMinAngle;
            _radialHeight = sect.Parameters.DxfList[0].RadialCenterHeight;
            _radialAngle = sect.Parameters.DxfList[0].RadialAngle;
            _cantAngle = sect.CantAngle(0);
            _dimensionArrow = arrow;
            _unitManager = um;
            
            var clearancePolylist = sect.ObjectList.SelectObjectsOfLayer(sect.Parameters.Common.LayerClearance.Name);
            if (clearancePolylist.Count > 0 && clearancePolylist[0].GeoType == ObjType.Polyline)
                _polyClearance = (SiGeoPolyline)clearancePolylist[0];

            // Only closed polylines are kept, so each area has an inside for PointInside to test.
            listArea = sect.ObjectList.SelectObjectsOfLayer(sect.Parameters.Common.LayerAreaOfInterest.Name).SelectObjectsOfType(ObjType.Polyline);
            // Walks backwards so that RemoveAt does not shift the indices still to be visited.
            for (var i = listArea.Count - 1; i >= 0; i--)
                if (!((SiGeoPolyline)listArea[i]).IsClosed)
                    listArea.RemoveAt(i);

            _polyListStraight = sect.ObjectList.SelectObjectsOfLayer(sect.Parameters.Common.LayerPolylineStraight.Name);
        }

        /// <summary>
        /// Returns an empty list when there is no clearance polyline; otherwise the mode selects
        /// one strategy, and modes not listed below also get an empty list.
        /// </summary>
        public SiGeoObjectList ExecuteAuto(GraphControl.MyMode mode)
        {
            var returnList = new SiGeoObjectList();
            if(_polyClearance == null || _polyClearance.GeoType != ObjType.Polyline)
                return returnList;

            if (mode == DimAutoConstHorizontal || mode == DimAutoConstVertical || mode == DimAutoConstPerpend || mode == DimAutoConstAbstNear)
            {
                var lenPoly = _polyClearance.Length;
                var pStart = new SiPoint();
                // The outline point nearest the origin is the first sample, and its distance along
                // the outline is the starting offset.
                _polyClearance.NearestPoint(new SiPoint (0, 0), ref pStart);
                var distStart = _polyClearance.DistanceAtPoint(pStart);
                // Truncation drops a final partial step, so the samples never wrap around onto the
                // start again; example: length 10, spacing 3, start 8 gives 3 samples at 8, 11 %
                // 10 = 1 and 14 % 10 = 4.
                var numStep = (int) (lenPoly/_constDist);
                for (var i = 0; i < numStep; distStart += _constDist, i++)
                {
                    switch (mode)
                    {
                        case DimAutoConstHorizontal:
                            returnList.AddRange(AddHorDimension(distStart % lenPoly));
                            break;
                        case DimAutoConstVertical:
                            returnList.AddRange(AddVertDimension(distStart % lenPoly));
                            break;
                        case DimAutoConstPerpend:
                            returnList.AddRange(AddPerpendDimension(distStart % lenPoly));
                            break;
                        case DimAutoConstAbstNear:
                            returnList.Add(AddConstNearDimension(distStart % lenPoly));
                            break;
                    }
                }
            }

            if (mode == DimAutoConstRadial)
            {
                // Rays sweep from -90° up to just under 270°, one full turn; the 0.01 margin keeps
                // 270°, the same direction as -90°, from being cast twice. Example: a 15° step
                // gives 24 rays.
                var start = -SiAngle.Rad90;
                while (start <= SiAngle.Rad270 - 0.01)
                {
                    returnList.AddRange(AddRadialDimension(start, _radialHeight, _cantAngle));
                    start += _radialAngle;
                }
            }

            if (mode == DimAutoCornerNear || mode == DimAutoCornerHalf)
            {
                // Works on the clone, reversed when its orientation is negative, so corners are
                // always walked with positive orientation and the bisector arithmetic below holds
                // for either winding.
                var poly = (SiGeoPolyline)_polyClearance.Clone();
                if(poly.OrientAngle < 0)
                    poly.Reverse();
                // For a closed outline the loop runs one index further, up to NumVerts.
                var ixEnd = poly.NumVerts;
                if (poly.IsClosed)
                    ixEnd++;
                for (int i = 0; i < ixEnd; i++)
                {
                    var p1 = poly.Point(i);
                    double dir1;
                    // The first vertex has no incoming segment, so the outgoing start direction is
                    // used; its turn angle is then zero and the probe points at a right angle to
                    // the first segment.
                    if (i > 0)
                        dir1 = poly.Segment(i - 1).EndDirection;
                    else
                        dir1 = poly.Segment(i).StartDirection;
                    var dir2 = poly.Segment(i).StartDirection;
                    var a = SiAngle.AngleDiff(dir1, dir2);
                    if (a <= SiAngle.Rad180)
                    {
                        // Only corners that turn by at most 180° are dimensioned; dir01 is the
                        // bisector of the incoming and outgoing directions rotated by -90°.
                        // Example: incoming 0° and outgoing 90° give a = 90°, bisector 45°, dir01
                        // = -45°.
                        var dir01 = SiAngle.AddAngle(dir1, a/2);
                        dir01 = SiAngle.AddAngle(dir01, -SiAngle.Rad90);
                        if (mode == DimAutoCornerNear)
                            returnList.Add(AddCornerNearDimension(p1, dir01));
                        if (mode == DimAutoCornerHalf)
                            returnList.Add(AddCornerHalfDimension(p1, dir01));
                    }
                }
            }

            if (mode == DimAutoAbsolutNear)
            {
                returnList.Add(AddAbsoluteNear());
            }

            return returnList;
        }
        
        /// <summary>
        /// Finds the overall shortest gap by testing both ways: each clearance vertex against the
        /// nearest point of every structure, then each structure vertex against the nearest
        /// clearance point, since the closest pair can have its vertex on either side. The area
        /// test always applies to the structure-side point, and the dimension always gets the
        /// vertex first and the nearest point second.
        /// </summary>
        public SiGeoObject AddAbsoluteNear()
        {
            var pickPolylineH = new SiPoint();
            var nearestPoint = new SiPoint();
            var pickStraight = new SiPoint();
            // If no candidate passes, the distance stays at MaxValue and the pick points keep
            // their initial values.
            var distMin = double.MaxValue;

            //between operatioanal poly and static objects
            for (var clrInd = 0; clrInd < _polyClearance.NumVerts; clrInd++)
                foreach (var obj in _polyListStraight)
                    if (obj.GeoType == ObjType.Polyline || obj.GeoType == ObjType.Polygon ||
                        obj.GeoType == ObjType.ArcPolyline || obj.GeoType == ObjType.ArcPolygon)
                    {
                        var dist = new SiGeoPolyline(obj).NearestPoint(_polyClearance.Point(clrInd), ref nearestPoint);
                        if (dist < distMin && (listArea.Count == 0 || PointInsideAreaOfInterest(nearestPoint)))
                        {
                            distMin = dist;
                            pickPolylineH = _polyClearance.Point(clrInd);
                            pickStraight = new SiPoint(nearestPoint);
                        }
                    }
            
            //between static objects and operational poly
            foreach (var obj in _polyListStraight)
                if (obj.GeoType == ObjType.Polyline || obj.GeoType == ObjType.Polygon ||
                    obj.GeoType == ObjType.ArcPolyline || obj.GeoType == ObjType.ArcPolygon)
                {
                    var poly = new SiGeoPolyline(obj);
                    for (var ixStatic = 0; ixStatic < poly.NumVerts; ixStatic++)
                    {
                        var dist = _polyClearance.NearestPoint(poly.Point(ixStatic), ref nearestPoint);
                        // Only a strictly smaller distance replaces the current pick, so on a tie
                        // the earlier candidate, from the first pass, wins.
                        if (!(dist < distMin)) continue;
                        if (listArea.Count != 0 && !PointInsideAreaOfInterest(poly.Point(ixStatic))) continue;
                        distMin = dist;
                        pickPolylineH = poly.Point(ixStatic);
                        pickStraight = new SiPoint(nearestPoint);
                    }
                }

            return DrawDimension(pickPolylineH, pickStraight, _color, _colorText, _layerDim, null, true);
        }
        
        /// <summary>
        /// Measures horizontally from the sample at distance dist to the nearest structure hit on
        /// the right and the nearest on the left, yielding zero, one or two dimensions.
        /// </summary>
        public SiGeoObjectList AddHorDimension(double dist)
        {
            var returnList = new SiGeoObjectList();
            var dir = _polyClearance.DirectionAtDistance(dist);
            if (_polyClearance.OrientAngle < 0)
                dir = SiAngle.AddAngle(dir, SiAngle.Rad180);
            var epsDir = _constDistMinAngle;
            // Samples where the outline runs horizontally within _constDistMinAngle are skipped,
            // since a horizontal probe there would run along the outline.
            if (SiAngle.AngleEqual(dir, 0, epsDir) || SiAngle.AngleEqual(dir, SiAngle.Rad180, epsDir))
                return returnList;              //not dimension if Horizontal objects (except ccw horizontal!!!)
            var pickPolylinePoint = _polyClearance.PointAtDistance(dist);
            if (!PointInsideAreaOfInterest(pickPolylinePoint)) return returnList;
            // The probe only fixes a direction, one unit to the right; the true argument and the
            // left/right split below expect hits on both sides of the sample point.
            var topPickPolylinePoint = new SiPoint(pickPolylinePoint);  //point for search in radius of collisions
            topPickPolylinePoint.Move(1, 0);
            var pntsArr = new SiPointList();
            foreach (var poly in _polyListStraight)
                if (poly.GeoType == ObjType.Polyline || poly.GeoType == ObjType.Polygon ||
                    poly.GeoType == ObjType.ArcPolyline || poly.GeoType == ObjType.ArcPolygon)
                {
                    var dPoint = new SiGeoPolyline(poly);
                    var pntList = new SiPointList();
                    if (dPoint.IntersectWithSegment(new SiSegment(pickPolylinePoint, topPickPolylinePoint), true, ref pntList) != 0)
                        pntsArr.AddRange(pntList.Clone());      //получен список пересечений
                }
            // Candidates that the clearance blocks are removed before any side is chosen.
            RemoveNotDimensionablePoints(pickPolylinePoint, ref pntsArr);   //удаление точек, до которых не возможен замер
            if (pntsArr.Count == 0) return returnList;          //no straight objects - no dimensions
            
            var pntsArrRight = new SiPointList();
            var pntsArrLeft = new SiPointList();
            // A hit with the same X as the sample falls into the left list.
            foreach(var p in pntsArr)
                if(p.X - pickPolylinePoint.X > 0)pntsArrRight.Add(p);
                else pntsArrLeft.Add(p);
            // On each side only the hit nearest the sample is dimensioned.
            if (pntsArrRight.Count > 0)
                returnList.Add(DrawDimension(pickPolylinePoint, 
                    pntsArrRight[pntsArrRight.NearestPointIx(pickPolylinePoint)], _color, _colorText, _layerDim, null, true));
            if (pntsArrLeft.Count > 0)
                returnList.Add(DrawDimension(pickPolylinePoint, 
                    pntsArrLeft[pntsArrLeft.NearestPointIx(pickPolylinePoint)], _color, _colorText, _layerDim, null, true));

            return returnList;
        }
        
        /// <summary>
        /// Same scheme as AddHorDimension with a vertical probe: hits above the sample go to the
        /// first list, hits at or below it to the second, and the nearest hit in each list is
        /// dimensioned.
        /// </summary>
        public SiGeoObjectList AddVertDimension(double dist)
        {
            var returnList = new SiGeoObjectList();
            var dir = _polyClearance.DirectionAtDistance(dist);
            if (_polyClearance.OrientAngle < 0)
                dir = SiAngle.AddAngle(dir, SiAngle.Rad180);
            var epsDir = _constDistMinAngle;
            // Skips samples where the outline already runs vertically within _constDistMinAngle.
            if (SiAngle.AngleEqual(dir, SiAngle.Rad90, epsDir) || SiAngle.AngleEqual(dir, SiAngle.Rad270, epsDir))
                return returnList;           //not dimension if Vertical objects (except ccw vertical!!!)
            var pickPolylinePoint = _polyClearance.PointAtDistance(dist);
            if (!PointInsideAreaOfInterest(pickPolylinePoint)) return returnList;
            var topPickPolylinePoint = new SiPoint(pickPolylinePoint);  //point for search in radius of collisions
            topPickPolylinePoint.Move(0, 1);
            var pntsArr = new SiPointList();              // список точек пересечения геометрии динамической и статической
            foreach (var poly in _polyListStraight)
                if (poly.GeoType == ObjType.Polyline || poly.GeoType == ObjType.Polygon ||
                    poly.GeoType == ObjType.ArcPolyline || poly.GeoType == ObjType.ArcPolygon)
                {
                    var dPoint = new SiGeoPolyline(poly);
                    var pntList = new SiPointList();
                    if (dPoint.IntersectWithSegment(new SiSegment(pickPolylinePoint, topPickPolylinePoint), true, ref pntList) != 0)
                        pntsArr.AddRange(pntList.Clone());      //получен список пересечений
                }
            RemoveNotDimensionablePoints(pickPolylinePoint, ref pntsArr);   //удаление точек, до которых не возможен замер
            if (pntsArr.Count == 0) return returnList;          //no straight objects - no dimensions

            var pDynRight = new SiPointList();
            var pDynLeft = new SiPointList();
            foreach(var p in pntsArr)
                if(p.Y - pickPolylinePoint.Y > 0)pDynRight.Add(p);
                else pDynLeft.Add(p);
            if (pDynRight.Count > 0)
                returnList.Add(DrawDimension(pickPolylinePoint, 
                    pDynRight[pDynRight.NearestPointIx(pickPolylinePoint)], _color, _colorText, _layerDim, null, true));
            if (pDynLeft.Count > 0)
                returnList.Add(DrawDimension(pickPolylinePoint, 
                    pDynLeft[pDynLeft.NearestPointIx(pickPolylinePoint)], _color, _colorText, _layerDim, null, true));

            return returnList;
        }
        
        /// <summary>
        /// Probes along the outline normal at the sample and dimensions the nearest hit on each
        /// side of the outline.
        /// </summary>
        public SiGeoObjectList AddPerpendDimension(double dist)
        {
            var returnList = new SiGeoObjectList();
            var dir = _polyClearance.DirectionAtDistance(dist);
            // The tangent is turned -90° for a positive orientation and +90° otherwise, so the
            // normal points to the same side of the outline whichever way it is wound; the probe
            // runs 2 units along it.
            if(_polyClearance.OrientAngle > 0)
                dir -= SiAngle.Rad90;
            else
                dir += SiAngle.Rad90;
            var pickPolylinePoint = _polyClearance.PointAtDistance(dist);
            if (!PointInsideAreaOfInterest(pickPolylinePoint)) return returnList;
            var topPickPolylinePoint = new SiPoint(pickPolylinePoint);  //point for search in radius of collisions
            topPickPolylinePoint.Polar(dir, 2);
            var pntsArr = new SiPointList();            //get intersection with static objects
            foreach (var poly in _polyListStraight)
                if (poly.GeoType == ObjType.Polyline || poly.GeoType == ObjType.Polygon ||
                    poly.GeoType == ObjType.ArcPolyline || poly.GeoType == ObjType.ArcPolygon)
                {
                    var gPoint = new SiGeoPolyline(poly);
                    var pntList = new SiPointList();
                    if (gPoint.IntersectWithSegment(new SiSegment(pickPolylinePoint, topPickPolylinePoint), true, ref pntList) > 0)
                        pntsArr.AddRange(pntList);      //получен список пересечений
                }
            RemoveNotDimensionablePoints(pickPolylinePoint, ref pntsArr);   //удаление точек, до которых не возможен замер
            if (pntsArr.Count == 0) return returnList;          //no straight objects - no dimensions

            var pntsArrPerpRight = new SiPointList();
            var pntsArrPerpLeft = new SiPointList();
            // Hits are split by bearing, not by coordinate: those within 0.1 rad of the bearing to
            // the first hit form one group, all others the opposite group.
            var dirDyn = pickPolylinePoint.AngleTo(pntsArr[0]);
            foreach (var p in pntsArr)
                if (SiAngle.AngleEqual(dirDyn, pickPolylinePoint.AngleTo(p), 0.1))
                    pntsArrPerpRight.Add(p);
                else
                    pntsArrPerpLeft.Add(p);
            if (pntsArrPerpRight.Count > 0)
                returnList.Add(DrawDimension(pickPolylinePoint, 
                    pntsArrPerpRight[pntsArrPerpRight.NearestPointIx(pickPolylinePoint)], _color, _colorText, _layerDim, null, true));
            if (pntsArrPerpLeft.Count > 0)
                returnList.Add(DrawDimension(pickPolylinePoint, 
                    pntsArrPerpLeft[pntsArrPerpLeft.NearestPointIx(pickPolylinePoint)], _color, _colorText, _layerDim, null, true));

            return returnList;
        }
        
        /// <summary>
        /// Takes the nearest point of every structure to the sample, filters them, and dimensions
        /// the closest remaining one; returns null when the sample lies outside the areas or no
        /// candidate remains.
        /// </summary>
        public SiGeoObject AddConstNearDimension(double dist)
        {
            var pickPolylinePoint = _polyClearance.PointAtDistance(dist);
            if (!PointInsideAreaOfInterest(pickPolylinePoint)) return null;
            var pntsArr = new SiPointList();              // список точек пересечения геометрии динамической и статической
            foreach (var poly in _polyListStraight)
                if (poly.GeoType == ObjType.Polyline || poly.GeoType == ObjType.Polygon ||
                    poly.GeoType == ObjType.ArcPolyline || poly.GeoType == ObjType.ArcPolygon)
                {
                    var gPoly = new SiGeoPolyline(poly);
                    var pickStraight = new SiPoint();
                    gPoly.NearestPoint(pickPolylinePoint, ref pickStraight);
                    pntsArr.Add(pickStraight);
                }
            RemoveNotDimensionablePoints(pickPolylinePoint, ref pntsArr);   //удаление точек, до которых не возможен замер
            if (pntsArr.Count == 0) return null;          //no straight objects - no dimensions

            return DrawDimension(pickPolylinePoint, 
                pntsArr[pntsArr.NearestPointIx(pickPolylinePoint)], _color, _colorText, _layerDim, null, true);
        }
        

        /// <summary>
        /// Casts one ray of length 100 from the radial center in direction ang, takes the structure
        /// hit nearest the center and pairs it with the clearance hit nearest that structure point,
        /// giving at most one dimension.
        /// </summary>
        public SiGeoObjectList AddRadialDimension(double ang, double radialH, double inclination)
        {
            // The center lies radialH from the origin at inclination + 90°; example: radialH 2 and
            // inclination 0 give (0, 2).
            var rayStart = new SiPoint(0,0).Polar(inclination + SiAngle.Rad90, radialH);
            var rayEnd = rayStart.Clone().Polar(ang, 100);
            var ray = new SiSegment(rayStart, rayEnd);
            var pntsArrDin = new SiPointList();
            _polyClearance.IntersectWithSegment(ray, false, ref pntsArrDin);
            // A ray that crosses no clearance yields no dimension, and the same holds when it
            // crosses no structure.
            if (pntsArrDin.Count == 0) return new SiGeoObjectList();
            var pntsArrStatic = new SiPointList();              // список точек пересечения геометрии динамической и статической
            foreach (var poly in _polyListStraight)
                if (poly.GeoType == ObjType.Polyline || poly.GeoType == ObjType.Polygon ||
                    poly.GeoType == ObjType.ArcPolyline || poly.GeoType == ObjType.ArcPolygon)
                {
                    var p2 = new SiGeoPolyline(poly);
                    var pList = new SiPointList();
                    p2.IntersectWithSegment(ray, false, ref pList);
                    pntsArrStatic.AddRange(pList);      //получен список пересечений
                }
            if (pntsArrStatic.Count == 0) return new SiGeoObjectList();

            var pickStraight = pntsArrStatic.OrderBy(o => o.DistanceTo(rayStart)).First();
            var pickPolylinePoint = pntsArrDin.OrderBy(o => o.DistanceTo(pickStraight)).First();
            // Radial hits are not passed through RemoveNotDimensionablePoints; only the area test
            // filters them.
            if (!PointInsideAreaOfInterest(pickPolylinePoint)) return new SiGeoObjectList();
            var returnList = new SiGeoObjectList
                {DrawDimension(pickPolylinePoint, pickStraight, _color, _colorText, _layerDim, null, false)};
            return returnList;
        }
        
        /// <summary>
        /// Dimensions from the corner p1 to the nearest point on any supported structure, whatever
        /// dir is; returns null when the corner lies outside the areas.
        /// </summary>
        public SiGeoObject AddCornerNearDimension(SiPoint p1, double dir)
        {
            if (!PointInsideAreaOfInterest(p1)) return null;
            // 1e10 stands for no candidate yet; p3 changes only when a structure is nearer, and
            // the NaN test below decides whether a dimension is drawn.
            var dist = 1e10;
            var p3 = new SiPoint();
            
            foreach (var poly in _polyListStraight)
                if (poly.GeoType == ObjType.Polyline || poly.GeoType == ObjType.Polygon ||
                    poly.GeoType == ObjType.ArcPolyline || poly.GeoType == ObjType.ArcPolygon)
                {
                    var gPoint = new SiGeoPolyline(poly);
                    var p3Local = new SiPoint();
                    var distLocal = gPoint.NearestPoint(p1, ref p3Local);
                    if (!(distLocal < dist)) continue;
                    dist = distLocal;
                    p3 = p3Local;
                }

            if (!double.IsNaN(p3.X))
                return DrawDimension(p1, p3, _color, _colorText, _layerDim, null, true);

            return null;
        }

        /// <summary>
        /// Looks along the bisector dir from corner p1 and dimensions to the first hit that lies
        /// ahead of the corner, checking plain polylines only.
        /// </summary>
        public SiGeoObject AddCornerHalfDimension(SiPoint p1, double dir)
        {
            if(!PointInsideAreaOfInterest(p1)) return null;
            var p2 = new SiPoint(p1);
            p2.Polar(dir, 1);
            foreach (var objGeo in _polyListStraight)
                if (objGeo.GeoType == ObjType.Polyline)
                {
                    var plgn = (SiGeoPolyline) objGeo;
                    var pntsArr = new SiPointList();
                    // Hits behind the corner can also appear, so only the first two hits are
                    // examined, and one counts only if its bearing from p1 matches dir within
                    // MPrec.
                    if (plgn.IntersectWithSegment(new SiSegment(p1, p2), true, ref pntsArr) <= 0) continue;
                    var p3 = new SiPoint(double.NaN, 0d);
                    if (SiAngle.AngleEqual(dir, p1.AngleTo(pntsArr[0]), SiBase.MPrec))
                        p3 = pntsArr[0];
                    else if (pntsArr.Count > 1)
                        if (SiAngle.AngleEqual(dir, p1.AngleTo(pntsArr[1]), SiBase.MPrec))
                            p3 = pntsArr[1];
                    // The first structure in list order that has a hit ahead returns, so a nearer
                    // hit on a later structure is never considered.
                    if (!double.IsNaN(p3.X))
                        return DrawDimension(p1, p3, _color, _colorText, _layerDim, null, true);
                }
            return null;
        }

        /// <summary>
        /// From one or two candidate points, keeps the one whose bearing from p1 is within 1° of
        /// dir, the nearer one if both match, and dimensions to it if it passes the area test.
        /// Example: dir 0°, with points 5 units right and 3 units left of p1, keeps the right one.
        /// A list that does not hold exactly one point is read at indices 0 and 1.
        /// </summary>
        public SiGeoObject DimensionInDirection(GraphControl.MyMode opMode, double dir, SiPoint p1, SiPointList parr)
        {
            // An X of NaN marks that no candidate matched.
            var localNearestPoint = new SiPoint (double.NaN, 0d);

            if (parr.Count == 1)
            {
                if(SiAngle.AngleEqual(p1.AngleTo(parr[0]), dir, SiAngle.RadFromDeg(1)))
                    localNearestPoint = parr[0];
            }
            else
            {
                var p1Angle = SiAngle.AngleEqual(p1.AngleTo(parr[0]), dir, SiAngle.RadFromDeg(1));
                var p2Angle = SiAngle.AngleEqual(p1.AngleTo(parr[1]), dir, SiAngle.RadFromDeg(1));
                if(p1Angle && p2Angle)          
                {
                    if (p1.DistanceTo(parr[0]) < p1.DistanceTo(parr[1]))
                        localNearestPoint = parr[0];
                    else
                        localNearestPoint = parr[1];
                }
                else if (p1Angle)
                    localNearestPoint = parr[0];
                else if (p2Angle)
                    localNearestPoint = parr[1];
            }
            if (!double.IsNaN(localNearestPoint.X))
            {
                if (listArea.Count == 0 || PointInsideAreaOfInterest(localNearestPoint))
                    return DrawDimension(p1, localNearestPoint, _color, _colorText, _layerDim, null, true);
            }
            return null;
        }
        
        /// <summary>
        /// Builds a dimension between p1 and p2 with the shared arrow block and labels it with
        /// their straight distance in the big distance unit. When pick is null the label goes to
        /// whichever endpoint is farther from (0, 1), or to p1 on a tie. Example: p1 (0,2) is 1
        /// away and p2 (3,1) is 3 away, so the label sits at p2.
        /// </summary>
        public SiGeoObject DrawDimension(SiPoint p1, SiPoint p2, Color col, Color colDimText, string layer, SiPoint pick, bool chkInOut)
        {
            var newG = new SiGeoDimension();

            if (pick == null)
            {
                pick = new SiPoint(p1);
                var localYTop = new SiPoint(0, 1);
                if (p2.DistanceTo(localYTop) > p1.DistanceTo(localYTop))
                    pick = new SiPoint(p2);
            }

            newG.CreateObject(p1, p2, p1, p2, 3, layer, col, colDimText, pick, 0.1,
                _dimensionArrow, 1);
            newG.Text.Text = _unitManager.BigDistanceUnit.GetValueAsString(p1.DistanceTo(p2), 3);
            return newG;
        }

        /// <summary>
        /// Keeps only candidates that p1 can reach without the measuring line crossing the
        /// clearance again or running through its inside.
        /// </summary>
        private void RemoveNotDimensionablePoints(SiPoint p1, ref SiPointList parr)
        {
            // Points within MPrec of each other are purged first; the list is then walked
            // backwards so that RemoveAt keeps the remaining indices valid.
            parr.Purge(SiBase.MPrec);
            for (var i = parr.Count - 1; i >= 0; i--)
            {
                var ray = new SiSegment(p1, parr[i]);
                var pntsArrDin = new SiPointList();
                var pntCount = _polyClearance.IntersectWithSegment(ray, false, ref pntsArrDin);
                // p1 lies on the clearance, so more than one crossing on the line to the candidate
                // means the line passes the outline again, and the candidate is dropped.
                if (pntCount > 1)
                    parr.RemoveAt(i);
                else
                {
                    // Candidates closer than 1 unit skip the inside test, whose 1-unit probe could
                    // reach past them.
                    if (p1.DistanceTo(parr[i]) < 1)
                        continue;
                    // Two probes, 0.01 and 1 along the line, catch a line that leaves p1 into the
                    // clearance's inside; if either probe is inside, the candidate is removed.
                    var p2 = p1.Clone();
                    var p3 = p1.Clone();
                    p2.Polar(p1.AngleTo(parr[i]), 0.01);
                    p3.Polar(p1.AngleTo(parr[i]), 1);
                    if (_polyClearance.PointInside(p2, SiBase.MPrec)>0 || _polyClearance.PointInside(p3, SiBase.MPrec) > 0)  
                        parr.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// True when no areas are defined or p1 lies inside or on the boundary of any area
        /// (non-negative PointInside).
        /// </summary>
        private bool PointInsideAreaOfInterest(SiPoint p1)
        {
            if(listArea.Count == 0)
            {
                return true;
            }
            foreach (var gp in listArea)
                if (((SiGeoPolyline) gp).PointInside(p1, SiBase.MPrec) >= 0)
                    return true;
            return false;
        }


        /// <summary>
        /// Clips each polyline of polyList to each area polyline and returns the pieces that pass
        /// through an area, each extended by the outside vertex before and after its inside run so
        /// that it reaches across the boundary. Non-polylines on either side are ignored, and
        /// polyList itself is returned when no piece is found.
        /// </summary>
        public static SiGeoObjectList PolylistInsideArea(SiGeoObjectList polyList, SiGeoObjectList polyAreaList)
        {
            var polylistInside = new SiGeoObjectList();

            foreach (var pA in polyAreaList)
            {
                if (pA.GeoType != ObjType.Polyline) continue;
                var polyA = (SiGeoPolyline)pA;
                foreach (var pOld in polyList)
                {
                    if (pOld.GeoType != ObjType.Polyline) continue;
                    var polyOld = (SiGeoPolyline)pOld;
                    var polyNew = new SiGeoPolyline();
                    var pcount = polyOld.NumVerts;
                    // Closed polylines are walked one index further.
                    if (polyOld.IsClosed)
                        pcount += 1;
                    var i = 0;
                    while (i < pcount)
                    {
                        // Skips vertices outside the area, where PointInside is negative.
                        while (i < pcount && polyA.PointInside(polyOld.Point(i), SiBase.MPrec) < 0)
                            i += 1;
                        if (i < pcount)
                        {
                            // Example: vertices out, in, in, out give one piece of all four,
                            // starting and ending outside.
                            if(i > 0)
                                polyNew.Add(polyOld.Point(i - 1));
                            polyNew.Add(polyOld.Point(i));
                            i += 1;
                            while (i < pcount && polyA.PointInside(polyOld.Point(i), SiBase.MPrec) >= 0)
                            {
                                polyNew.Add(polyOld.Point(i));
                                i += 1;
                            }
                            if (i < pcount)
                            {
                                polyNew.Add(polyOld.Point(i));
                            }
                            // A piece is stored, and a new one started, only once it has at least
                            // two vertices.
                            if (polyNew.NumVerts > 1)
                            {
                                polylistInside.Add(polyNew);
                                polyNew = new SiGeoPolyline();
                            }
                        }
                        // After a piece ends, its closing outside vertex is stepped over; the search
                        // for the next inside vertex resumes right after it.
                        i += 1;
                    }
                }
            }
            if (polylistInside.Count == 0)
                return polyList;
            return polylistInside;
        }

        /// <summary>
        /// Dimensions a user-picked point: a pick on the clearance (within 0.001) is measured to
        /// the nearest structure point, and a pick on a structure (within 0.05) to the nearest
        /// clearance point; any other pick returns null.
        /// </summary>
        public SiGeoObject DimensionManualPointNear(SiPoint operationPoint)
        {
            if(_polyClearance == null || _polyClearance.NumVerts == 0)
                return null;
            SiPoint pickStraight;
            var p3 = new SiPoint();
            // The pick is snapped onto the clearance before the search, so the dimension starts
            // exactly on the outline.
            if (_polyClearance.NearestPoint(operationPoint, ref p3) < 0.001)
            {
                operationPoint = new SiPoint(p3);
                // With no straight-layer objects, this branch falls through to null.
                if (_polyListStraight.Count > 0)
                {
                    var distMin = 1e10;
                    var p3Local = new SiPoint();
                    foreach(var po in _polyListStraight)
                        if (po.GeoType == ObjType.Polyline || po.GeoType == ObjType.Polygon ||
                            po.GeoType == ObjType.ArcPolyline || po.GeoType == ObjType.ArcPolygon)
                        {
                            var gp = new SiGeoPolyline(po);
                            var p3Out = new SiPoint();
                            var distLocal = gp.NearestPoint(operationPoint, ref p3Out);
                            if (!(distLocal < distMin)) continue;
                            distMin = distLocal;
                            p3Local = new SiPoint(p3Out);
                        }

                    pickStraight = new SiPoint(p3Local);
                    return DrawDimension(operationPoint, pickStraight, _color, _colorText, _layerDim, null, false);
                }
            }
            else
            {
                var operationPointReal = new SiPoint();
                var tempPoint = new SiPoint();
                SiGeoObject tempPolyline = null; 
                foreach (var po in _polyListStraight)
                    if (po.GeoType == ObjType.Polyline || po.GeoType == ObjType.Polygon ||
                        po.GeoType == ObjType.ArcPolyline || po.GeoType == ObjType.ArcPolygon)
                        if(new SiGeoPolyline(po).NearestPoint(operationPoint, ref tempPoint) < 0.05)
                        {
                            // Every structure within 0.05 overwrites the previous match, so the
                            // last one in list order is used, not the nearest.
                            tempPolyline = po;
                            operationPointReal = new SiPoint(tempPoint);
                        }
                if (tempPolyline != null)
                {
                    // The pick is snapped onto that structure before the nearest clearance point
                    // is found.
                    operationPoint = new SiPoint(operationPointReal);
                    _polyClearance.NearestPoint(operationPoint, ref p3);
                    pickStraight = new SiPoint(p3);
                    return DrawDimension(operationPoint, pickStraight, _color, _colorText, _layerDim, null, false);
                }
            }

            return null;
        }


        
    }
}
