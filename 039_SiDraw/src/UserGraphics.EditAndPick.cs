/*
 * Applies editing commands to the shapes in geoDatabase and picks shapes under the cursor or
 * inside a window. Trimming, merging, exploding and dimensioning remove each replaced object from
 * geoDatabase and record it in objectsRemoved, then add the new pieces to both geoDatabase and
 * objectsAdded. Extending, vertex edits and smoothing change or add shapes without that
 * bookkeeping. Picking walks geoDatabase in order and turns arcs, circles, points, dimensions and
 * images into lines or polylines, so a few 2D/3D hit tests serve every type. Printing takes two
 * calls: PrintDrawing0 stores the chosen PrintDialog in globalObject and starts a window
 * selection, and PrintDrawing later reads it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using SiGraphic;
using SiReferences;
using ZalvaVia;

namespace SiDraw
{
	public partial class UserGraphics : UserControl
	{
		/// <summary>
		/// Draws the outline as XOR lines, so drawing the same polygon twice erases it. Vertices
		/// are shifted by panelGraf's location and then converted to screen coordinates, because
		/// DrawReversibleLine works in screen space.
		/// </summary>
		public void DrawReversiblePolygon(SiGeoPolyline poly)
		{
			int endvertex = poly.NumVerts - 1;
			// A closed shape gets one extra segment back to the start: 4 vertices give 3 segments
			// when open and 4 when closed.
			if (poly.IsClosed)
				endvertex++;

			for (int i = 0; i < endvertex; i++)
			{
				Point p1 = PointToScreen(new Point((int)poly.Point(i).X + this.panelGraf.Location.X, (int)poly.Point(i).Y + this.panelGraf.Location.Y));
				Point p2 = PointToScreen(new Point((int)poly.Point(i + 1).X + this.panelGraf.Location.X, (int)poly.Point(i + 1).Y + this.panelGraf.Location.Y));
				ControlPaint.DrawReversibleLine(p1, p2, Color.DarkGray);
			}
		}



		/// <summary>
		/// Removes the part of obj between the two intersections with trimList that bracket the
		/// pick point. Positions are distances measured along obj from its start. Returns true only
		/// when obj was replaced in geoDatabase.
		/// </summary>
		private bool ExecuteTrim(SiGeoObjectList trimList, SiGeoObject obj, SiPoint pickPoint)
		{
			if (obj.GeoType == SiGeoObject.ObjType.polyline)
			{
				SiGeoPolyline obPolyL = (SiGeoPolyline)obj;
				SiPoint isectP = new SiPoint();
				double pickDist = 0;
				// distance of the pick point obja
				obPolyL.NearestPoint(pickPoint, ref isectP);
				pickDist = obPolyL.DistanceAtPoint(isectP);

				SiPointList ipList = new SiPointList();

				for (int i = 0; i < trimList.Count; i++)
				{
					// Each cutting shape is converted to a polyline so that one intersection
					// routine handles lines, arcs and circles alike.
					if (trimList[i] is SiGeoPolyline || trimList[i] is SiGeoLine || trimList[i] is SiGeoArc || trimList[i] is SiGeoCircle)
					{
						SiPointList pList = new SiPointList();
						obPolyL.IntersectWithPolyline(new SiGeoPolyline(trimList[i]), ref pList);
						ipList.AddRange(pList);
					}
				}

				if (ipList.Count == 0)
					return false;

				List<double> distList = new List<double>();
				foreach (SiPoint p in ipList)
				{
					distList.Add(obPolyL.DistanceAtPoint(p));
				}

				// Sorted ascending so neighbouring entries bracket the pick: with cuts at 3, 8 and
				// 12 and a pick at 10, the span from 8 to 12 is removed.
				distList.Sort();

				SiGeoPolyline polyL1 = null, polyL2 = null;

				// With only one cut, a closed shape has no separate piece that could be dropped.
				if ((distList.Count == 1) && (obPolyL.IsClosed == true))
				{
					return false;
				}

				if (!obPolyL.IsClosed)
				{
					// Pick before the first cut: only polyL2, the part after distList[0], is kept.
					if (pickDist < distList[0])
					{
						if (obPolyL.SplitAtDistance(distList[0], out polyL1, out polyL2) > 0)
						{
							geoDatabase.RemoveObject(obPolyL);
							objectsRemoved.Add(obPolyL);
							geoDatabase.Add(polyL2);
							objectsAdded.Add(polyL2);
							return true;
						}
					}
					else if (pickDist > distList[distList.Count - 1])
					{
						if (obPolyL.SplitAtDistance(distList[distList.Count - 1], out polyL1, out polyL2) > 0)
						{
							geoDatabase.RemoveObject(obPolyL);
							objectsRemoved.Add(obPolyL);
							geoDatabase.Add(polyL1);
							objectsAdded.Add(polyL1);
							return true;
						}
					}

					int indexNear;
					// Stops at the first cut not below the pick and steps back one. With cuts 3,
					// 8, 12 and a pick at 10, the loop stops at index 2, so indexNear becomes 1
					// and the cuts are at 8 and 12.
					for (indexNear = 0; pickDist > distList[indexNear]; indexNear++) ;
					indexNear--;
					if (obPolyL.SplitAtDistance(distList[indexNear], out polyL1, out polyL2) > 0)
					{
						if (polyL1 == null || polyL2 == null)
							return false;

						SiGeoPolyline polyLtmp1 = null, polyLtmp2 = null;

						// polyL2 starts at the first cut, so the second cut is given relative to
						// it: 12 - 8 = 4. polyLtmp2 is what lies beyond that cut.
						if (polyL2.SplitAtDistance(distList[indexNear + 1] - distList[indexNear], out polyLtmp1, out polyLtmp2) > 0)
						{
							if (polyLtmp1 == null || polyLtmp2 == null)
								return false;
						}

						// Keeps the piece before the first cut and the piece after the second cut.
						// The middle piece, which holds the pick, is discarded.
						geoDatabase.RemoveObject(obPolyL);
						geoDatabase.Add(polyL1);
						geoDatabase.Add(polyLtmp2);
						objectsRemoved.Add(obPolyL);
						objectsAdded.Add(polyL1);
						objectsAdded.Add(polyLtmp2);
						return true;
					}
				}
				else // obPolyL is closed
				{
					// On a closed shape, a pick outside the range of cuts lies on the stretch that
					// passes the start point. Only polyLtmp1, the part from the first cut to the
					// last cut, survives. Example: on a loop of length 20 with cuts at 3 and 8 and
					// a pick at 1, the span from 3 to 8 is kept.
					if ((pickDist < distList[0]) || (pickDist > distList[distList.Count - 1]))
					{
						if (obPolyL.SplitAtDistance(distList[0], out polyL1, out polyL2) > 0)
						{
							if (polyL1 == null || polyL2 == null)
								return false;

							SiGeoPolyline polyLtmp1 = null, polyLtmp2 = null;
							if (polyL2.SplitAtDistance(distList[distList.Count - 1] - distList[0], out polyLtmp1, out polyLtmp2) > 0)
							{
								if (polyLtmp1 == null || polyLtmp2 == null)
									return false;
							}
							geoDatabase.RemoveObject(obPolyL);
							geoDatabase.Add(polyLtmp1);
							objectsRemoved.Add(obPolyL);
							objectsAdded.Add(polyLtmp1);
							return true;
						}
					}

					int indexNear;
					for (indexNear = 0; pickDist > distList[indexNear]; indexNear++) ;
					indexNear--;
					if (obPolyL.SplitAtDistance(distList[indexNear], out polyL1, out polyL2) > 0)
					{
						if (polyL1 == null || polyL2 == null)
							return false;

						SiGeoPolyline polyLtmp1 = null, polyLtmp2 = null;
						if (polyL2.SplitAtDistance(distList[indexNear + 1] - distList[indexNear], out polyLtmp1, out polyLtmp2) > 0)
						{
							if (polyLtmp1 == null || polyLtmp2 == null)
								return false;
						}
						geoDatabase.RemoveObject(obPolyL);
						// The remaining piece runs from the second cut through the start point to
						// the first cut. Appending polyL1 after polyLtmp2 joins the two parts into
						// one continuous polyline.
						polyLtmp2.Append(polyL1);
						geoDatabase.Add(polyLtmp2);
						objectsRemoved.Add(obPolyL);
						objectsAdded.Add(polyLtmp2);
						return true;
					}
				}

			}
			else if (obj.GeoType == SiGeoObject.ObjType.line)
			{
				SiGeoLine obLine = (SiGeoLine)obj;
				// The polyline copy is used only for intersections and the pick distance. The kept
				// pieces are clones of the line with their endpoints moved.
				SiGeoPolyline obPolyL = new SiGeoPolyline((SiGeoObject)obLine);
				SiPoint isectP = new SiPoint();
				double pickDist = 0;
				// distance of the pick point obja
				obLine.NearestPoint(pickPoint, ref isectP);
				pickDist = obPolyL.DistanceAtPoint(isectP);

				SiPointList ipList = new SiPointList();

				for (int i = 0; i < trimList.Count; i++)
				{
					if (trimList[i] is SiGeoPolyline || trimList[i] is SiGeoLine || trimList[i] is SiGeoArc || trimList[i] is SiGeoCircle)
					{
						SiPointList pList = new SiPointList();
						obPolyL.IntersectWithPolyline(new SiGeoPolyline(trimList[i]), ref pList);
						ipList.AddRange(pList);
					}
				}

				if (ipList.Count == 0)
					return false;

				List<double> distList = new List<double>();
				foreach (SiPoint p in ipList)
				{
					// On a straight line, the distance from P1 equals the distance along the line.
					distList.Add(obLine.P1.DistanceTo(p));
				}

				distList.Sort();

				SiGeoLine polyL1 = null, polyL2 = null;

				if (pickDist < distList[0])
				{
					// Pick before the first cut: the clone keeps everything past that cut by
					// moving P1 onto it.
					polyL2 = (SiGeoLine)((SiGeoObject)obLine).Clone();
					polyL2.P1 = obLine.PointAtDistance(distList[0]);
					geoDatabase.RemoveObject(obLine);
					objectsRemoved.Add(obLine);
					geoDatabase.Add(polyL2);
					objectsAdded.Add(polyL2);
					return true;
				}
				else if (pickDist > distList[distList.Count - 1])
				{
					polyL1 = (SiGeoLine)((SiGeoObject)obLine).Clone();
					polyL1.P2 = obLine.PointAtDistance(distList[distList.Count - 1]);
					geoDatabase.RemoveObject(obLine);
					objectsRemoved.Add(obLine);
					geoDatabase.Add(polyL1);
					objectsAdded.Add(polyL1);
					return true;
				}
				else
				{
					int indexNear;
					for (indexNear = 0; pickDist > distList[indexNear]; indexNear++) ;
					indexNear--;
					polyL1 = (SiGeoLine)((SiGeoObject)obLine).Clone();
					polyL2 = (SiGeoLine)((SiGeoObject)obLine).Clone();
					polyL1.P2 = obLine.PointAtDistance(distList[indexNear]);
					polyL2.P1 = obLine.PointAtDistance(distList[indexNear + 1]);
					geoDatabase.RemoveObject(obLine);
					objectsRemoved.Add(obLine);
					// A piece no longer than MPrec, as when a cut falls on an endpoint, is not
					// added, although the original is still removed.
					if (polyL1.Length > SiBase.MPrec)
					{
						geoDatabase.Add(polyL1);
						objectsAdded.Add(polyL1);
					}
					if (polyL2.Length > SiBase.MPrec)
					{
						geoDatabase.Add(polyL2);
						objectsAdded.Add(polyL2);
					}
					return true;
				}
			}

			return false;
		}



		/// <summary>
		/// Extends an end of a line or polyline to the intersection with a dehnList shape that lies
		/// closest to the pick point. obj is changed in place. Returns true for lines and polylines
		/// even when no candidate is found, and false for other types.
		/// </summary>
		private bool ExecuteDehn(SiGeoObjectList dehnList, SiGeoObject obj, SiPoint pickPoint)
		{
			SiGeoObject tmpNearest = new SiGeoObject(SiGeoObject.ObjType.point);
			// The MaxValue coordinates mark "no candidate yet" and are tested again before
			// anything is moved.
			SiPoint tmpminDist = new SiPoint(double.MaxValue, double.MaxValue);
			bool isEndP = false;

			if (obj.GeoType == SiGeoObject.ObjType.line)
			{
				SiGeoLine lineobj = (SiGeoLine)obj;

				// all intersection points are now check with the nearest one
				foreach (SiGeoObject tmp in dehnList)
				{
					if (tmp is SiGeoLine)
					{
						SiGeoLine ggg = (SiGeoLine)tmp;
						SiPoint chP = new SiPoint();
						if (lineobj.IntersectLine(ggg, SiGeoObject.ConstIntersect.intersect_all, ref chP) > 0)
						{
							// CheckDehnNear rejects points lying on the line itself, so only
							// points beyond its ends can become candidates.
							CheckDehnNear(lineobj, ggg, pickPoint, ref tmpNearest, chP, ref tmpminDist);
						}
					}
					else if (tmp is SiGeoPolyline || tmp is SiGeoArc || tmp is SiGeoCircle)
					{
						SiGeoPolyline poly = new SiGeoPolyline(tmp);
						SiPointList ipList = new SiPointList();
						if (poly.IntersectWithSegment(lineobj.Segment(), true, ref ipList) > 0)
						{
							for (int n = 0; n < ipList.Count; n++)
							{
								CheckDehnNear(lineobj, poly, pickPoint, ref tmpNearest, ipList[n], ref tmpminDist);
							}
						}
					}
				}
			}
			else if (obj.GeoType == SiGeoObject.ObjType.polyline)
			{
				SiGeoPolyline polyobj = (SiGeoPolyline)obj;
				SiPoint npoint = new SiPoint();
				// Only an end segment near the pick is considered. The tolerance is half the pick
				// box converted to drawing units: a 10-pixel box at 0.5 units per pixel gives 2.5.
				double SelectBox = (PickBoxSize / 2) * graf.PixelSizeX;
				foreach (SiGeoObject tmp in dehnList)
				{
					if (tmp is SiGeoLine)
					{
						SiGeoLine lineobj = (SiGeoLine)tmp;
						SiPointList ipList = new SiPointList();
						SiPoint isect1 = new SiPoint();
						SiPoint isect2 = new SiPoint();
						// For the first segment, a candidate must lie behind the start point: the
						// angle from the start point to the candidate must match the reversed
						// start direction within 0.1.
						SiSegment seg = polyobj.Segment(0);
						if (seg.NearestPoint(pickPoint, ref npoint) < SelectBox)
						{
							int r = seg.IntersectWithSegment(lineobj.Segment(), SiGeoObject.ConstIntersect.intersect_all, ref isect1, ref isect2);
							if ((r > 0) && SiAngle.AngleEqual(seg.StartDirection + SiAngle.Rad180, seg.StartPoint.AngleTo(isect1), 0.1))
							{
								if (CheckDehnNear(polyobj, lineobj, pickPoint, ref tmpNearest, isect1, ref tmpminDist))
									isEndP = false;
							}

							if ((r > 1) && SiAngle.AngleEqual(seg.StartDirection + SiAngle.Rad180, seg.StartPoint.AngleTo(isect2), 0.1))
							{
								if (CheckDehnNear(polyobj, lineobj, pickPoint, ref tmpNearest, isect2, ref tmpminDist))
									isEndP = false;
							}
						}

						// For an open polyline, index NumVerts - 2 is its last segment. Here a
						// candidate must lie ahead of the end point, along the end direction.
						seg = polyobj.Segment(polyobj.NumVerts - 2);
						if (seg.NearestPoint(pickPoint, ref npoint) < SelectBox)
						{
							int r = seg.IntersectWithSegment(lineobj.Segment(), SiGeoObject.ConstIntersect.intersect_all, ref isect1, ref isect2);
							if ((r > 0) && SiAngle.AngleEqual(seg.EndDirection, seg.EndPoint.AngleTo(isect1), 0.1))
							{
								if (CheckDehnNear(polyobj, lineobj, pickPoint, ref tmpNearest, isect1, ref tmpminDist))
									isEndP = true;
							}
							if ((r > 1) && SiAngle.AngleEqual(seg.EndDirection, seg.EndPoint.AngleTo(isect2), 0.1))
							{
								if (CheckDehnNear(polyobj, lineobj, pickPoint, ref tmpNearest, isect2, ref tmpminDist))
									isEndP = true;
							}
						}
					}
					else if (tmp is SiGeoPolyline || tmp is SiGeoArc || tmp is SiGeoCircle)
					{
						SiGeoPolyline poly = new SiGeoPolyline(tmp);
						SiPointList ipList = new SiPointList();

						SiSegment seg = polyobj.Segment(0);
						if (seg.NearestPoint(pickPoint, ref npoint) < SelectBox)
						{
							poly.IntersectWithSegment(seg, true, ref ipList);
							for (int n = 0; n < ipList.Count; n++)
							{
								if (SiAngle.AngleEqual(seg.StartDirection + SiAngle.Rad180, seg.StartPoint.AngleTo(ipList[n]), 0.1) && CheckDehnNear(polyobj, poly, pickPoint, ref tmpNearest, ipList[n], ref tmpminDist))
								{
									isEndP = false;
								}
							}
						}

						seg = polyobj.Segment(polyobj.NumVerts - 2);
						if (seg.NearestPoint(pickPoint, ref npoint) < SelectBox)
						{
							poly.IntersectWithSegment(seg, true, ref ipList);
							for (int n = 0; n < ipList.Count; n++)
							{
								if (SiAngle.AngleEqual(seg.EndDirection, seg.EndPoint.AngleTo(ipList[n]), 0.1) && CheckDehnNear(polyobj, poly, pickPoint, ref tmpNearest, ipList[n], ref tmpminDist))
								{
									isEndP = true;
								}
							}
						}
					}
				}
			}
			else
				return false;

			// tmpNearest starts as a point object and takes the type of a boundary only when
			// CheckDehnNear accepts a candidate.
			if ((tmpNearest.GeoType == SiGeoObject.ObjType.line) || (tmpNearest.GeoType == SiGeoObject.ObjType.polyline))
			{
				if ((tmpminDist.X != double.MaxValue) && (tmpminDist.Y != double.MaxValue))
				{
					if (obj.GeoType == SiGeoObject.ObjType.line)
					{
						SiGeoLine lineobj = (SiGeoLine)obj;
						// The endpoint nearer to the found point is the one that moves.
						if (lineobj.P1.DistanceTo(tmpminDist) < lineobj.P2.DistanceTo(tmpminDist))
							lineobj.P1 = new SiPoint(tmpminDist);
						else
							lineobj.P2 = new SiPoint(tmpminDist);
					}
					else if (obj.GeoType == SiGeoObject.ObjType.polyline)
					{
						SiGeoPolyline polyobj = (SiGeoPolyline)obj;
						// isEndP chooses between moving the first vertex and moving the last
						// vertex.
						if (!isEndP)
						{
							polyobj.SetVertex(0, new SiVertex(tmpminDist));
						}
						else
						{
							polyobj.SetVertex(polyobj.NumVerts - 1, new SiVertex(tmpminDist));
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Accepts pres when it does not lie on obj within MPrec and is closer to the pick than the
		/// current best. On acceptance both refs are updated and true is returned. Example: with
		/// the current best 5 from the pick, a new point 3 away replaces it.
		/// </summary>
		private bool CheckDehnNear(SiGeoObject obj, SiGeoObject olist, SiPoint pickPoint, ref SiGeoObject oNear, SiPoint pres, ref SiPoint pNear)
		{
			SiPoint dummyPoint = new SiPoint();
			if (obj is SiGeoLine)
			{
				if (((SiGeoLine)(obj)).NearestPoint(pres, ref dummyPoint) < SiBase.MPrec)
				{
					return false;
				}
			}
			else if (obj is SiGeoPolyline)
			{
				if (((SiGeoPolyline)(obj)).NearestPoint(pres, ref dummyPoint) < SiBase.MPrec)
				{
					return false;
				}
			}
			// Against the initial MaxValue point, the first valid candidate is always accepted.
			if (pres.DistanceTo(pickPoint) < pNear.DistanceTo(pickPoint))
			{
				pNear = pres;
				oNear = olist;
				return true;
			}
			return false;

		}

		/// <summary>
		/// Adds p as a vertex of the segment that GetSegmentAtPoint finds at p. If no segment is
		/// found, the user is prompted again for a point.
		/// </summary>
		private void InsertVertex(SiGeoPolyline poly, SiPoint p)
		{
			SiSegment seg = null;
			int segIndex = poly.GetSegmentAtPoint(p, out seg);
			if (seg == null)
			{
				GetPoint(null, txtSelectPoint, true);
				return;
			}

			if (!poly.IsClosed)
			{
				SiPoint nearestP = new SiPoint();
				if (segIndex == 0)
				{
					double dp1np = seg.NearestPoint(p, ref nearestP);
					// If the distance to P1 equals the distance to the segment, the nearest point
					// is P1, so p lies beyond the start and becomes the new first vertex. Example:
					// segment (0,0)-(10,0) and p = (-2,0) give 2 and 2, so p is inserted at index
					// 0.
					if(SiBase.IsEqual(p.DistanceTo(seg.P1), dp1np, SiBase.MPrec))
						poly.InsertVertex(0, new SiVertex(p));
					else
						poly.InsertVertex(segIndex + 1, new SiVertex(p));
				}
				else if (segIndex == (poly.NumVerts - 2))
				{
					double dp2np = p.DistanceTo(seg.P2);
					double dnp = seg.NearestPoint(p, ref nearestP);
					// The same test at P2 appends p beyond the last vertex.
					if (SiBase.IsEqual(dp2np, dnp, SiBase.MPrec))
						poly.Add(p);
					else
						poly.InsertVertex(segIndex + 1, new SiVertex(p));
				}
				else
					poly.InsertVertex(segIndex + 1, new SiVertex(p));
			}
			else
				poly.InsertVertex(segIndex + 1, new SiVertex(p));

			poly.Purge(SiBase.MPrec);

		}

		/// <summary>
		/// Removes only the first vertex within MPrec of p. If no vertex is that close, nothing
		/// changes.
		/// </summary>
		private void RemoveVertex(SiGeoPolyline poly, SiPoint p)
		{
			for (int i = 0; i < poly.NumVerts; i++)
			{
				if (p.DistanceTo(poly.Point(i)) < SiBase.MPrec)
				{
					poly.VertexList.RemoveAt(i);
					return;
				}
			}
		}

		/// <summary>
		/// CreatePolylines builds polylines from selectedObjects, which is passed by ref. The
		/// objects it puts into notAddedObjects are deleted from geoDatabase, and the built
		/// polylines are added.
		/// </summary>
		private void ExecuteMerge()
		{
			SiGeoObjectList tmpList = new SiGeoObjectList();
			foreach (SiGeoObject tmp in selectedObjects)
			{
				tmpList.Add(tmp);
			}

			SiGeoPolylineList pl = new SiGeoPolylineList();
			SiGeoObjectList notAddedObjects = new SiGeoObjectList();
			pl.CreatePolylines(ref selectedObjects, ref notAddedObjects);

			objectsRemoved.AddRange(notAddedObjects);
			geoDatabase.RemoveObjectList(notAddedObjects);

			objectsAdded.AddPolylineList(pl);

			geoDatabase.AddPolylineList(pl);

		}

		private void ExecuteProperties()
		{
			// Opens the property dialog modally on the current selection. ShowDialog returns only
			// after the dialog is closed.
			FormProperty fp = new FormProperty(this.selectedObjects, this.layerList, this.registry, this.languageNode);
			fp.ShowDialog();
		}

		private void ExecuteSmooth()
		{
			// Smooths operationObject with a distance of 0.2 and at most 10 iterations. The yellow
			// result is added beside the original, which stays in place.
			if (!(operationObject is SiGeoPolyline))
				return;

			double maxdist = 0.2;
			int maxIterations = 10;
			SiGeoPolyline smoothPoly = ((SiGeoPolyline)operationObject).PolylineSmooth(maxdist, maxIterations);
			smoothPoly.Color = Color.Yellow;
			geoDatabase.Add(smoothPoly);
		}

		private void DrawDimension0(SiPoint orgP1, SiPoint orgP2, SiPoint p1, SiPoint p2, SiPoint pick)
		{
			SiGeoDimension dim = new SiGeoDimension();
			dim.CreateObject(orgP1, orgP2, p1, p2, dimensionDigits, this.layerList.CurrentLayer.Name, this.layerList.CurrentLayer.Color, Color.White, pick, 0.1, CurrentDimensionArrow, 1);
			// The label is the measured distance p1-p2 scaled by conversionFactorX, formatted with
			// 3 as the digit argument. Example: a distance of 12.5 with a factor of 1000 is shown
			// as 12500.
			dim.Text.Text = SiBase.DoubleToString((AxSettings.conversionFactorX * p1.DistanceTo(p2)), 3);
			objectsAdded.Add(dim);
			geoDatabase.Add(dim);
		}

		/// <summary>
		/// Objects whose Explode returns null stay untouched. Otherwise the parts are added before
		/// the original is removed.
		/// </summary>
		private void Explode(SiGeoObjectList list)
		{
			foreach (SiGeoObject g in list)
			{
				SiGeoObjectList tmpList = g.Explode();
				if (tmpList != null)
				{
					geoDatabase.AddRange(tmpList);

					objectsAdded.AddRange(tmpList);
					objectsRemoved.Add(g);
					geoDatabase.RemoveObject(g);
				}
			}
		}

		private void PrintDrawing0()
		{
			PrintDialog printDialog1 = new PrintDialog();
			// Cancelling the dialog ends the command without starting a window selection.
			if (printDialog1.ShowDialog()
				!= DialogResult.OK)
				return;

			this.globalObject = printDialog1;
			SetTextBoxCommand("Window to be printed:");
			SelectWindow(null);
		}

		private void PrintDrawing(SiPoint p1, SiPoint p2)
		{
			// Taking absolute differences makes width and height independent of the order in which
			// the corners were picked.
			double wW = Math.Abs(p2.X - p1.X);
			double wH = Math.Abs(p2.Y - p1.Y);

			// globalObject holds the PrintDialog stored by PrintDrawing0, so this call needs that
			// one first.
			if (globalObject == null)
				return;

			MessageBox.Show(((PrintDialog)this.globalObject).PrinterSettings.PaperSizes.Count.ToString());
			return;
		}

		/// <summary>
		/// Hit-tests within half the pick box. A hit on an unknown or hidden layer returns null.
		/// </summary>
		public SiGeoObject FindOneGeoObject(Point point)
		{
			SiGeoObject retObj = null;
			PickedOnGeometricObject(point, PickBoxSize / 2, ref retObj);
			if (retObj != null)
			{
				SiLayer objectLayer = layerList.GetByName(retObj.Layer);
				if (objectLayer == null || objectLayer.IsOn == false)
					return null;

				// Locked layers block a pick except while Trim is in its first state.
				if ((OperationModeCmd != OperationMode.Trim) || (OperationStateCmd != OperationState.First))
				{
					if (objectLayer.IsLocked == true)
						return null;
				}

			}
			return retObj;
		}

		public SiGeoObjectList FindGeoObjectsByWindow(SiGeoPolyline poly)
		{
			SiGeoObjectList retList = new SiGeoObjectList();
			// Only a four-vertex window is accepted; any other shape returns an empty list.
			if (poly.NumVerts != 4)
				return retList;

			foreach (SiGeoObject g in geoDatabase)
			{
				SiLayer objectLayer = layerList.GetByName(g.Layer);
				if (objectLayer == null || objectLayer.IsOn == false)
					continue;

				if ((OperationModeCmd != OperationMode.Trim) || (OperationStateCmd != OperationState.First))
				{
					if (objectLayer.IsLocked == true)
						continue;
				}

				// The test depends on the drag direction. A window whose second corner is to the
				// right of the first needs ObjectInside > 0, while a right-to-left window also
				// accepts a result of 0.
				if (poly.Point(1).X > poly.Point(0).X)
				{
					if (poly.ObjectInside(g, SiBase.MPrec) > 0)
						retList.Add(g);
				}
				else
				{
					if (poly.ObjectInside(g, SiBase.MPrec) >= 0)
						retList.Add(g);
				}
			}
			return retList;
		}

		/// <summary>
		/// Outside normal view, graf.Org3DPoint picks the point, with NaN in X meaning nothing was
		/// hit. In normal view, every cloud point within pixdist pixels in XY matches, and the last
		/// match in list order wins. selectedPoint is left unchanged when nothing is found.
		/// </summary>
		public void PickedOnPointInCloud(Point e, int pixdist, ref PointXYZC selectedPoint)
		{
			PointXYZC p = new PointXYZC();
			if (graf.ViewNormal == false)
			{
				p = graf.Org3DPoint(graf.OrgPliste, e, pixdist / 2);
				if (!float.IsNaN(p.X))
				{
					selectedPoint = p;
					return;
				}
			}
			else
			{
				p = new PointXYZC((float)graf.OrgValueX(e.X), (float)graf.OrgValueY(e.Y), 0, Color.Empty);
				double minDist = pixdist * graf.PixelSizeX;
				foreach (PointXYZC pp in graf.OrgPliste)
				{
					if (p.DistanceXYTo(pp) < minDist)
					{
						selectedPoint = pp;
					}
				}
			}
		}


		/// <summary>
		/// Returns the pick point on the first object in database order that is hit, or a point
		/// with NaN X if none is hit.
		/// </summary>
		private SiPoint3d PickedOnGeometricObject(Point e, int pixdist, ref SiGeoObject selectedObject)
		{
			SiPoint3d selectedPoint;
			foreach (SiGeoObject o in geoDatabase)
			{
				if (o.GeoType == SiGeoObject.ObjType.polyline)
				{
					selectedPoint = PickedOnPolyline((SiGeoPolyline)(o), e, pixdist, ref selectedObject);
					if (!double.IsNaN(selectedPoint.X))
					{
						return selectedPoint;
					}
				}
				else if (o.GeoType == SiGeoObject.ObjType.arc || o.GeoType == SiGeoObject.ObjType.circle)
				{
					// The arc or circle is tested as a temporary polyline, so selectedObject is
					// reset to the original object.
					SiGeoPolyline poly = new SiGeoPolyline(o);
					selectedPoint = PickedOnPolyline(poly, e, pixdist, ref selectedObject);
					if (!double.IsNaN(selectedPoint.X))
					{
						selectedObject = o;
						return selectedPoint;
					}
				}
				else if (o.GeoType == SiGeoObject.ObjType.line)
				{
					selectedPoint = PickedOnLine((SiGeoLine)(o), e, pixdist, ref selectedObject);
					if (!double.IsNaN(selectedPoint.X))
					{
						return selectedPoint;
					}
				}
				else if (o.GeoType == SiGeoObject.ObjType.point)
				{
					SiGeoPoint gp = (SiGeoPoint)o;
					// A point becomes a line one pixel long so that the line hit test can be used
					// for it.
					SiGeoLine tmpLine = new SiGeoLine(gp, gp);
					tmpLine.P2.X += graf.PixelSizeX;
					selectedPoint = PickedOnLine(tmpLine, e, pixdist, ref selectedObject);
					if (!double.IsNaN(selectedPoint.X))
					{
						selectedObject = o;
						return selectedPoint;
					}
				}
				else if (o.GeoType == SiGeoObject.ObjType.text)
				{
					selectedPoint = PickedOnText((SiGeoText)(o), e, pixdist, ref selectedObject);
					if (!double.IsNaN(selectedPoint.X))
					{
						return selectedPoint;
					}
				}
				else if (o.GeoType == SiGeoObject.ObjType.dimension)
				{
					// A dimension is hit through its line first and then through its text.
					selectedPoint = PickedOnLine(((SiGeoDimension)(o)).Line, e, pixdist, ref selectedObject);
					if (!double.IsNaN(selectedPoint.X))
					{
						selectedObject = o;
						return selectedPoint;
					}
					selectedPoint = PickedOnText(((SiGeoDimension)(o)).Text, e, pixdist, ref selectedObject);
					if (!double.IsNaN(selectedPoint.X))
					{
						selectedObject = o;
						return selectedPoint;
					}
				}

				// Images are tested through their destination rectangle at the current pixel size.
				if (o.GeoType == SiGeoObject.ObjType.image)
				{
					SiGeoPolyline tmpPL = ((SiGeoImage)(o)).DestRect(graf.PixelSizeX, graf.PixelSizeY);
					selectedPoint = PickedOnPolyline(tmpPL, e, pixdist, ref selectedObject);
					if (!double.IsNaN(selectedPoint.X))
					{
						selectedObject = o;
						return selectedPoint;
					}
				}
			}
			return new SiPoint3d(double.NaN,0,0);
		}

		private SiPoint3d PickedOnPolyline(SiGeoPolyline polyur, Point e, int pixdist, ref SiGeoObject selectedObject)
		{
			// ViewNormal chooses the 2D test or the 3D test.
			SiPoint3d selectedPoint = null;
			if (graf.ViewNormal)
			{
				selectedPoint = PickedOn2dPolyline(polyur, e, pixdist, ref selectedObject);
			}
			else
			{
				selectedPoint = PickedOn3dPolyline(polyur, e, pixdist, ref selectedObject);
			}
			return selectedPoint;
		}

		private SiPoint3d PickedOnLine(SiGeoLine lineur, Point e, int pixdist, ref SiGeoObject selectedObject)
		{
			SiPoint3d selectedPoint = new SiPoint3d();

			if (graf.ViewNormal)
			{
				selectedPoint = PickedOn2dLine(lineur, e, pixdist, ref selectedObject);
			}
			else
			{
				SiGeoLine3d l3g = new SiGeoLine3d(lineur);
				// selectedObject is cleared so that a non-null value afterwards means a hit. The
				// caller then gets the 2D line rather than the temporary 3D copy.
				selectedObject = null;
				selectedPoint = PickedOn3dLine(l3g, e, pixdist, ref selectedObject);
				if (selectedObject != null)
					selectedObject = lineur;
			}
			return selectedPoint;
		}
	}
}
