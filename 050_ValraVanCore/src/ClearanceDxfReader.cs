/*
 * Finds one closed outline in a drawing file and turns it into a clearance profile made of
 * straight and arc segments. ReadObjListClearance first tries ready-made polylines; if none is
 * closed, it rebuilds a polyline from loose lines. ToClearanceProfile accepts only the
 * single-polyline list that this search produces. It converts each vertex and its successor into a
 * segment array for PolyLineClearanceProfile.Create.
 */
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.NorraviaWagon3D;
using ZalvaVia;
using SiReferences;
using System;
using System.IO;

namespace ValraVan.Core
{
    public static class ClearanceDxfReader
    {
        public static SiGeoObjectList ReadObjListClearance(string filename)
        {
            SiGeoObjectList clearance = new SiGeoObjectList();
            if (!File.Exists(filename))
                return clearance;

            AllDxfLists lists = new AllDxfLists();
            lists.ReadFromDxf(filename);

            // search for polylines
            foreach (SiGeoPolyline pl in lists.GeoObjects.Polylines)
            {
                // Polylines with a length of 1.0 or less are skipped as candidates.
                if (pl.Length <= 1.0)
                    continue;

                // check if the polyline is closed
                pl.Purge(SiBase.MPrec);
                // The first closed polyline found is the only one taken; the loop stops after
                // adding it.
                if (pl.IsClosed)
                {
                    clearance.Add(pl);
                    break;
                }
                else
                {
                    // An open polyline whose end lies within MPrec of its start is treated as
                    // closed. Its last vertex is dropped, so the closing segment is not doubled.
                    if (pl.PStart.DistanceTo(pl.PEnd) < SiBase.MPrec)
                    {
                        pl.VertexList.RemoveAt(pl.NumVerts - 1);  // the last vertex is a duplicate and has to be removed
                        pl.IsClosed = true;
                        clearance.Add(pl);
                        break;
                    }
                }
            }

            // in dxf all polylines may be splittet into lines
            // reconstruct the polyline
            if (clearance.Count == 0 && lists.GeoObjects.Lines.Count > 0)
            {
                // This fallback runs only when no polyline qualified. The first line seeds the
                // polyline, and the remaining lines form the pool it draws from.
                SiGeoPolyline pl = new SiGeoPolyline(lists.GeoObjects.Lines[0]);
                lists.GeoObjects.Lines.RemoveAt(0);

                AllGeoLists allLines = new AllGeoLists();
                allLines.Lines.AddRange(lists.GeoObjects.Lines);
                SiGeoObjectList objList = allLines.AsSiGeoObjectList();
                SiGeoObjectList joinedList = new SiGeoObjectList();

                bool stat;
                do
                {
                    // Keeps calling JoinSegment until it reports false.
                    stat = pl.JoinSegment(ref objList, ref joinedList, SiBase.MPrec);

                } while (stat);

                // The rebuilt outline is kept only if it ends up closed; otherwise the returned
                // list stays empty.
                if (pl.IsClosed)
                    clearance.Add(pl);

            }

            return clearance;
        }

        public static IClearanceProfile ToClearanceProfile(string filename, SiGeoObjectList list)
        {
            // Returns null unless the list holds exactly one polyline.
            if (list.Count != 1)
                return null;

            SiGeoPolyline geoObject = list[0] as SiGeoPolyline;
            if (geoObject == null)
                return null;

            return ToClearanceProfile(filename, geoObject);
        }

        static IClearanceProfile ToClearanceProfile(string filename, SiGeoPolyline polyline)
        {
            var list = new System.Collections.Generic.List<double[]>(polyline.NumVerts);

            int n = polyline.VertexList.Count;
            // Pairs each vertex with the one after it, wrapping with modulo so the closing segment
            // is included. With n = 4, i = 3 pairs with vertex 0.
            for (int i = 0; i < n; i++)
            {
                SiVertex vertex = polyline.VertexList[i];
                SiVertex next = polyline.VertexList[(i + 1) % n];
                list.Add(ToSegmentArray(vertex, next));
            }

            return Brimeto.Rw.Core.ClearanceProfiles.PolyLineClearanceProfile.Create(filename, list);
        }

        static double[] ToSegmentArray(SiVertex vertex, SiPoint next)
        {
            double bulge = vertex.Bulge;
            const double zero = 1e-10;
            // A near-zero bulge gives a straight segment stored as just its start point. Otherwise
            // the array holds start, arc center and radius, with the radius signed by the bulge. A
            // bulge of -0.5, for example, gives {sx, sy, cx, cy, -r}.
            if (Math.Abs(bulge) < zero)
            {
                return new double[] { vertex.X, vertex.Y };
            }
            else
            {
                Brimeto.Rw.Core.VectorMath.Point2D start = new Brimeto.Rw.Core.VectorMath.Point2D(vertex.X, vertex.Y);
                Brimeto.Rw.Core.VectorMath.Point2D end = new Brimeto.Rw.Core.VectorMath.Point2D(next.X, next.Y);
                Brimeto.Rw.Core.VectorMath.Geometry.Arc2D arc = new Brimeto.Rw.Core.VectorMath.Geometry.Arc2D(start, end, bulge); // bulge is tan(deg / 4.0)

                Brimeto.Rw.Core.VectorMath.Point2D center = arc.Center;
                return new double[] { start.X, start.Y, center.X, center.Y, Math.Sign(bulge) * arc.Radius };
            }
        }
    }
}
