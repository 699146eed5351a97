/*
 * Reads a DXF file as text lines and turns its group-code/value pairs into the CAD program's
 * objects, all appended to the single AllDxfLists held in GesamtListe. LoadDxfFile drives the
 * whole import: it first scans every pair for handle code 5 to raise Maxref, then cuts the
 * ENTITIES, BLOCKS and TABLES sections into flat pair lists with the static section extractors.
 * ExtractEntityList, through DxfExtractEntity, splits such a flat list into one pair list per
 * record of a given type, each starting at a code-0 pair carrying that name. Each Create…FromDxf
 * method looks up the codes it needs and returns null when a required code is absent, and the
 * caller then drops that record. The whole reader assumes every group code sits on an even line
 * index with its value on the following line.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using SiReferences;

namespace ZalvaVia
{
    /// <summary>
    /// Diese Klasse ermöglicht das Importieren von DXF-Dateien
    /// </summary>
    public class SiReadDxf
    {
        /// <summary>
        /// Gesammelte DXF-Objekte (Layer, Textstyles, Linietypen, Blöcke und Geo-Objekte bei POINT, LINE, CIRCLE, ARC, LWPOLYLINE, POLYLINE, TEXT und INSERT)
        /// </summary>
        public AllDxfLists GesamtListe
        {
            get { return gesamtListe; }
            set { gesamtListe = value;}
        }
        /// <summary>
        /// Created once with the reader and never cleared by LoadDxfFile, which only appends to it;
        /// a second load on the same reader adds to the earlier objects unless a fresh AllDxfLists
        /// is assigned through the setter first.
        /// </summary>
        private AllDxfLists gesamtListe = new AllDxfLists();

        /// <summary>
        /// Laden einer DXF Datei
        /// </summary>
        /// <param name="DxfFile">Dxf-Dateiname</param>
        /// <returns>true bei OK, false bei error</returns>
        public bool LoadDxfFile(string DxfFile)
        {
            string[] allLines = null;
            // A read failure such as a missing file or a bad path returns false before anything is
            // added. This is the only guarded step, so an exception thrown later while converting
            // values reaches the caller.
            try
            {
                allLines = File.ReadAllLines(DxfFile);
            }
            catch (Exception)
            {
                return false;
            }

            // da dieser Datei keine Liste mit den gültigen Handles vorweisen kann (in DXF Dateien, aus den Originalzeichnungen entfernte Handles verursachen jedoch Doppelbelegungen, die die Konflikterkennung verhindern)
            // ermittelt Sima-CAD bei DXF-Konvertierungen das höchste vorkommende Handle
            long maxhand = 0;
            // Steps by two over code lines only, so a 5 that appears as a value is never taken for
            // a code. Stopping at Length - 1 keeps i + 1 inside the array. All sections are
            // scanned here, tables and blocks included, not only the entities.
            for (int i = 0; i < allLines.Length - 1; i += 2)
            {
                if (allLines[i].Trim() == "5")
                {
                    // Handles are hexadecimal, e.g. 1F gives 31. A value that does not parse is
                    // skipped instead of ending the scan.
                    try { maxhand = Convert.ToInt64(allLines[i + 1].Trim(), 16); }
                    catch (Exception) { continue; }
                    // Maxref only ever rises, so after the loop it holds the larger of its earlier
                    // value and the highest parsable handle in the file.
                    if (maxhand > GesamtListe.Maxref)
                        GesamtListe.Maxref = maxhand;
                }

            }
            // The ENTITIES section comes back as one flat pair list. The type names below are
            // matched exactly, ignoring case, so LINE does not also collect LWPOLYLINE or POLYLINE
            // records, and POLYLINE records carry their VERTEX records with them.
            int ix = 0;
            // extrahiere alle Entities im Entitiesblock (nur innerhalb des Entitiesblocks darf gesetzt werden!
            DxfPairList dxfAlleEntities = DxfExtractEntities(allLines, ref ix);
            // extrahiere die jeweiligen Entitylisten 
            // POINT
            List<DxfPairList> allePoints = ExtractEntityList(dxfAlleEntities, "POINT");
            //LINE
            List<DxfPairList> alleLines = ExtractEntityList(dxfAlleEntities, "LINE");
            //ARC
            List<DxfPairList> alleArcs = ExtractEntityList(dxfAlleEntities, "ARC");
            //CIRCLE
            List<DxfPairList> alleCircles = ExtractEntityList(dxfAlleEntities, "CIRCLE");
            //LWPOLYLINE vom Typ 17 (Lightweight-Polyline)
            List<DxfPairList> alleLwPolylines = ExtractEntityList(dxfAlleEntities, "LWPOLYLINE");
            //POLYLINE vom Typ 1 (Heavy-Polyline (+RC)
            List<DxfPairList> alleHvPolylines = ExtractEntityList(dxfAlleEntities, "POLYLINE");
            //INSERT
            List<DxfPairList> alleInserts = ExtractEntityList(dxfAlleEntities, "INSERT");
            //TEXT
            List<DxfPairList> alleTextes = ExtractEntityList(dxfAlleEntities, "TEXT");

            // Points
            foreach (DxfPairList point_item in allePoints)
            {
                // Each type is converted in this fixed order and appended in file order. A null
                // result means a required code was missing, and the record is dropped without any
                // message.
                SiGeoPoint point_dxf = CreatePointFromDxf(point_item);
                if (point_dxf != null)
                    GesamtListe.GeoObjects.Points.Add(point_dxf);
            }
            // A line needs both end points; see CreateLineFromDxf.
            foreach (DxfPairList line_item in alleLines)
            {
                SiGeoLine line_dxf = CreateLineFromDxf(line_item);
                if (line_dxf != null)
                   GesamtListe.GeoObjects.Lines.Add(line_dxf);
            }
            foreach (DxfPairList arc_item in alleArcs)
            {
                SiGeoArc arc_dxf = CreateArcFromDxf(arc_item);
                if (arc_dxf != null)
                    GesamtListe.GeoObjects.Arcs.Add(arc_dxf);
            }
            foreach (DxfPairList circle_item in alleCircles)
            {
                SiGeoCircle circle_dxf = CreateCircleFromDxf(circle_item);
                if (circle_dxf != null)
                    GesamtListe.GeoObjects.Circles.Add(circle_dxf);
            }
            // Lightweight polylines keep all vertices inside one record; heavy polylines below
            // gather theirs from VERTEX sub-records. Both kinds end up in the same Polylines list.
            foreach (DxfPairList lwpoly_item in alleLwPolylines)
            {
                SiGeoPolyline lwpoly_dxf = CreatePolylineFromDxf(lwpoly_item);
                if (lwpoly_dxf != null)
                    GesamtListe.GeoObjects.Polylines.Add(lwpoly_dxf);
            }
            foreach (DxfPairList hvpoly_item in alleHvPolylines)
            {
                SiGeoPolyline hvpoly_dxf = CreateHVPolylineFromDxf(hvpoly_item);
                if (hvpoly_dxf != null)
                    GesamtListe.GeoObjects.Polylines.Add(hvpoly_dxf);
            }
            foreach (DxfPairList insert_item in alleInserts)
            {
                // Inserts can be read before the blocks because an insert keeps only the block
                // name as a string, not a reference to a BlockItem.
                SiGeoInsert insert_dxf = CreateInsertFromDxf(insert_item);
                if (insert_dxf != null)
                {
                    GesamtListe.GeoObjects.Inserts.Add(insert_dxf);
                }
            }
            foreach (DxfPairList text_item in alleTextes)
            {
                // Which coordinates a text needs depends on its justification codes; see
                // CreateTextFromDxf.
                SiGeoText Text_dxf = CreateTextFromDxf(text_item);
                if (Text_dxf != null)
                    GesamtListe.GeoObjects.Textes.Add(Text_dxf);
            }
            // Blöcke sind in der Sektion Blocks
            int ix2 = 0;
            // Scans the file again from the top for the BLOCKS section. Each BLOCK record ends at
            // the first following code-0 pair, so it holds the block header only, not the entities
            // drawn inside the block.
            DxfPairList dxfAlleBlocks = DxfExtractBlocks(allLines, ref ix2);
            List<DxfPairList> alleBloecke = ExtractEntityList(dxfAlleBlocks, "BLOCK");
            foreach (DxfPairList block_item in alleBloecke)
            {
                // Only the block name is kept; a block without code 2 is skipped.
                BlockItem blk_dxf = CreateBlockFromDxf(block_item);
                if (blk_dxf != null)
                    GesamtListe.Blocks.Add(blk_dxf);
            }


            // Tabellen: Layer, Textstyles, Linientypen und Bemaßungsstile
            int ix3 = 0;
            // TABLES holds LAYER, STYLE, LTYPE and DIMSTYLE records inside TABLE/ENDTAB wrappers.
            // The wrappers' own 0 pairs read TABLE and ENDTAB, so they never match a record name
            // and only end the record before them.
            DxfPairList dxfAlleTables = DxfExtractTables(allLines, ref ix3);
            // extrahiere die jeweiligen Tablelisten von LAYER, STYLE, LTYPE und DIMSTYLE
            List<DxfPairList> alleLayers = ExtractEntityList(dxfAlleTables, "LAYER");
            foreach (DxfPairList layer_item in alleLayers)
            {
                // Layers without a name code are skipped; all other layers are appended even if a
                // layer of that name already exists in the list.
                LayerListItem layer_dxf = CreateLayerFromDxf(layer_item);
                if (layer_dxf != null)
                    GesamtListe.Layers.Add(layer_dxf);
            }
            List<DxfPairList> alleStyles = ExtractEntityList(dxfAlleTables, "STYLE");
            foreach (DxfPairList style_item in alleStyles)
            {
                TextStyleListItem style_dxf = CreateStyleFromDxf(style_item);
                // Text styles follow the same rule: name required, font optional.
                if (style_dxf != null)
                    GesamtListe.Textstyles.Add(style_dxf);
            }
            List<DxfPairList> alleLTypes = ExtractEntityList(dxfAlleTables, "LTYPE");
            foreach (DxfPairList ltype_item in alleLTypes)
            {
                LineTypeListItem ltype_dxf = CreateLTypeFromDxf(ltype_item);
                if (ltype_dxf != null)
                    GesamtListe.Linetypes.Add(ltype_dxf);
            }
            List<DxfPairList> alleDimensionDefs = ExtractEntityList(dxfAlleTables, "DIMSTYLE");
            foreach (DxfPairList dim_item in alleDimensionDefs)
            {
                DimensionListItem dim_dxf = CreateDimensionDefFromDxf(dim_item);
                if (dim_dxf != null)
                    GesamtListe.DimensionDefs.Add(dim_dxf);
            }
            // True only says the file could be read. A file with none of these sections still
            // yields true with nothing added.
            return true;
        }
        // erzeuge den Layer aus einem Dxf-Dokument
        private LayerListItem CreateLayerFromDxf(DxfPairList dxf)
        {
            LayerListItem newLayer = new LayerListItem();
            // Code 2 carries the name and is the only required code; without it the record gives
            // null.
            int pos = dxf.FindKey("2");
            if (pos >= 0)       // Layername  
            {
                newLayer.Name = dxf[pos].val;
                // Code 62 is the color number, converted with SiBase.StringToInt and stored as
                // returned.
                pos = dxf.FindKey("62");
                if (pos >= 0)   // Farbe
                {
                    newLayer.AcadColor = SiBase.StringToInt(dxf[pos].val);
                }
                return newLayer;
            }
            return null;
        }
        // erzeuge den Textstyle aus einem Dxf-Dokument (nutzwertneutral: nur Name und Font wird ausgewertet)
        private TextStyleListItem CreateStyleFromDxf(DxfPairList dxf)
        {
            TextStyleListItem newStyle = new TextStyleListItem();
            // Only code 2 (name) and code 3 (font) are read; all other style values stay at the
            // initial values of TextStyleListItem.
            int pos = dxf.FindKey("2");
            if (pos >= 0)       // Stylename  
            {
                newStyle.Name = dxf[pos].val;
                pos = dxf.FindKey("3");
                if (pos >= 0)   // Font
                {
                    newStyle.Style = dxf[pos].val;
                }
                return newStyle;
            }
            return null;
        }
        // erzeuge den Linetype aus einem Dxf-Dokument 
        private LineTypeListItem CreateLTypeFromDxf(DxfPairList dxf)
        {
            LineTypeListItem newLType = new LineTypeListItem();
            // Only the name and the descriptive text of code 3 are taken; the dash pattern codes
            // are not read.
            int pos = dxf.FindKey("2");
            if (pos >= 0)
            {
                newLType.Name = dxf[pos].val;
                pos = dxf.FindKey("3");
                if (pos >= 0)   // Beschreibungstext
                {
                    newLType.Description = dxf[pos].val;
                }
                return newLType;
            }
            return null;
        }
        // erzeuge die Dimensionsvorlage aus einem Dxf-Dokument 
        private DimensionListItem CreateDimensionDefFromDxf(DxfPairList dxf)
        {
            DimensionListItem newDim = new DimensionListItem();
            // Same pattern as the line types: name required, code 3 optional and stored as
            // Description.
            int pos = dxf.FindKey("2");
            if (pos >= 0)
            {
                newDim.Name = dxf[pos].val;
                pos = dxf.FindKey("3");
                if (pos >= 0)   // Beschreibungstext
                {
                    newDim.Description = dxf[pos].val;
                }
                return newDim;
            }
            return null;
        }
        // erzeuge den Block aus einem Dxf-Dokument
        private BlockItem CreateBlockFromDxf(DxfPairList dxf)
        {
            BlockItem newBlock = new BlockItem();
            // Only the name is taken, because the block record handed in ends before the block's
            // contents.
            int pos = dxf.FindKey("2");
            if (pos >= 0)
            {
                newBlock.Name = dxf[pos].val;
                return newBlock;
            }
            return null;
        }
        // erzeuge einen SiGeoPoint aus einem Dxf-Dokument POINT
        //0
        //POINT
        //5
        //A66
        //100
        //AcDbEntity
        //8
        //BFD2PC
        //100
        //AcDbPoint
        //10
        //1595.03771212667
        //20
        //4043.86234162785
        //30
        //0.0
        private SiGeoPoint CreatePointFromDxf(DxfPairList dxf)
        {
            SiGeoPoint point = new SiGeoPoint();
            // Layer and color are optional. The point is kept only if both 10 and 20 exist, and
            // the Z value 30 is ignored.
            int pos = dxf.FindKey("8");// Layer
            if (pos >= 0)
                point.Layer = dxf[pos].val;
            pos = dxf.FindKey("62");// color
            if (pos >= 0)
            {
                // Convert.ToInt32 accepts only plain integer text; a value such as 7.0 throws a
                // FormatException that ends the whole load.
                point.ColorAcad = Convert.ToInt32(dxf[pos].val);
            }
            pos = dxf.FindKey("10");// Punkt
            if (pos >= 0)
            {
                point.X = SiBase.StringToDouble(dxf[pos].val);
                pos = dxf.FindKey("20");
                if (pos >= 0)
                {
                    point.Y = SiBase.StringToDouble(dxf[pos].val);
                    return point;
                }
            }
            return null;
        }
        // erzeuge einen SiGeoLine aus einem Dxf-Dokument
        private SiGeoLine CreateLineFromDxf(DxfPairList dxf)
        {
            SiGeoLine line = new SiGeoLine();
            // Layer and color are optional, but all four of 10, 20, 11 and 21 must exist or the
            // line is dropped. Each is found by its code, not by its position in the record, and Z
            // values 30/31 are ignored.
            int pos = dxf.FindKey("8");// Layer
            if (pos >= 0)
                line.Layer = dxf[pos].val;
            pos = dxf.FindKey("62");// color
            if (pos >= 0)
            {
                line.ColorAcad = Convert.ToInt32(dxf[pos].val);
            }
            pos = dxf.FindKey("10");// Startpunkt
            if (pos >= 0)
            {
                line.P1.X = (SiBase.StringToDouble(dxf[pos].val));
                pos = dxf.FindKey("20");
                if (pos >= 0)
                {
                    line.P1.Y = SiBase.StringToDouble(dxf[pos].val);
                    pos = dxf.FindKey("11");// Endpunkt
                    if (pos >= 0)
                    {
                        line.P2.X = (SiBase.StringToDouble(dxf[pos].val));
                        pos = dxf.FindKey("21");
                        if (pos >= 0)
                        {
                            line.P2.Y = SiBase.StringToDouble(dxf[pos].val);
                            return line;
                        }
                    }
                }
            }
            return null;
        }
        // erzeuge einen SiGeoArc aus einem Dxf-Dokument
        //   0
        //ARC
        //5
        //855
        //100
        //AcDbEntity
        //8
        //BFD2PC
        //100
        //AcDbCircle
        //10 center x
        //1497.19271212624
        //20 center y
        //3963.7773411412
        //30
        //0.0
        //40 Radius
        //89.26
        //210
        //0.0
        //220
        //0.0
        //230
        //1.0
        //100
        //AcDbArc
        //50 start angle
        //150.0131670496
        //51 endangle
        //210.0
        private SiGeoArc CreateArcFromDxf(DxfPairList dxf)
        {
            SiGeoArc arc = new SiGeoArc();
            // Center, radius and both angles are all required. The nested checks return null at
            // the first missing code, even when Center has already been set on the discarded arc.
            int pos = dxf.FindKey("8");// Layer
            if (pos >= 0)
                arc.Layer = dxf[pos].val;
            pos = dxf.FindKey("62");// color
            if (pos >= 0)
            {
                arc.ColorAcad = Convert.ToInt32(dxf[pos].val);
            }
            pos = dxf.FindKey("10");// Mittelpunkt
            SiPoint center = new SiPoint();
            if (pos >= 0)
            {
                center.X = (SiBase.StringToDouble(dxf[pos].val));
                pos = dxf.FindKey("20");
                if (pos >= 0)
                {
                    center.Y = SiBase.StringToDouble(dxf[pos].val);
                    arc.Center = center;
                    pos = dxf.FindKey("40");
                    if (pos >= 0)
                    {
                        arc.Radius = SiBase.StringToDouble(dxf[pos].val);
                        pos = dxf.FindKey("50");
                        if (pos >= 0)
                        {
                            // DXF gives arc angles in degrees and draws counterclockwise from
                            // start to end, so the sample above spans 150.01 to 210.0, about 60
                            // degrees. Both angles pass through SiAngle.RadFromDeg before they are
                            // stored.
                            arc.StartAngle = SiAngle.RadFromDeg(SiBase.StringToDouble(dxf[pos].val));
                            pos = dxf.FindKey("51");
                            if (pos >= 0)
                            {
                                arc.EndAngle = SiAngle.RadFromDeg(SiBase.StringToDouble(dxf[pos].val));
                                return arc;
                            }
                        }
                    }
                }
            }
            return null;
        }

        // erzeuge einen SiGeoCircle aus einem Dxf-Dokument
        private SiGeoCircle CreateCircleFromDxf(DxfPairList dxf)
        {
            SiGeoCircle circle = new SiGeoCircle();
            // Needs 10, 20 and 40. The center is written straight into circle.Center, whereas the
            // arc builds a separate SiPoint and assigns it.
            int pos = dxf.FindKey("8");// Layer
            if (pos >= 0)
                circle.Layer = (dxf[pos].val);
            pos = dxf.FindKey("62");// color
            if (pos >= 0)
            {
                circle.ColorAcad = Convert.ToInt32(dxf[pos].val);
            }
            pos = dxf.FindKey("10");// Mittelpunkt
            if (pos >= 0)
            {
                circle.Center.X = (SiBase.StringToDouble(dxf[pos].val));
                pos = dxf.FindKey("20");
                if (pos >= 0)
                {
                    circle.Center.Y = SiBase.StringToDouble(dxf[pos].val);
                    pos = dxf.FindKey("40");
                    if (pos >= 0)
                    {
                        circle.Radius = SiBase.StringToDouble(dxf[pos].val);
                        return circle;
                    }
                }
            }
            return null;
        }
        // erzeuge einen SiGeoText aus einem Dxf-Dokument 
        // Text im Dxf: 
        // 40 - Textgröße
        // 50 - Rotation in Grad
        //  1 - Textstring
        // 51 - Neigungswinkel
        //  7 - Textstyle
        //  frei
        // 72 - horizontale Ausrichtung
        //  -  0 = left
        //  -  1 = center
        //  -  2 = right
        //  -  3 = aligned (wenn Vertikale Ausrichtung = 0)
        //  -  4 = middle (ausgerichtet und in der Höhe gefittet wenn Vertikler Wert = 0)
        //  -  5 = fit (ausgerichtet und in der Größe gefittet wenn Vertikler Wert = 0) 
        // 73 - vertikale Ausrichtung
        //  -  0 = baseline
        //  -  1 = bottom
        //  -  2 = middle
        //  -  3 = top
        // 10, 20 und 30  (bei 0,0,x) 
        //          untenLinks 
        //       bei allen anderen Kodes:
        //       Einfügepunkt wird gesetzt:
        // -    links oben           ==> horizontal Ausrichtung Wert = 0, vertikale Ausrichtung Wert = 3
        // -    mitte oben           ==> horizontal Ausrichtung Wert = 1 ,vertikale Ausrichtung Wert =3
        // -    rechts oben          ==> horizontal Ausrichtung Wert = 2 ,vertikale Ausrichtung Wert =3
        // -    links mitte          ==> horizontal Ausrichtung Wert = 0 ,vertikale Ausrichtung Wert =2
        // -    mitte mitte          ==> horizontal Ausrichtung Wert = 1 ,vertikale Ausrichtung Wert =2
        // -    rechts mitte         ==> horizontal Ausrichtung Wert = 2 ,vertikale Ausrichtung Wert =2
        // -    links unten          ==> horizontal Ausrichtung Wert = 0 ,vertikale Ausrichtung Wert =1
        // -    mitte unten          ==> horizontal Ausrichtung Wert = 1 ,vertikale Ausrichtung Wert =1
        // -    rechts unten         ==> horizontal Ausrichtung Wert = 2 ,vertikale Ausrichtung Wert =1
        // 11, 21 und 31  Ausgrichtungspunkt wird gesetzt:
        // -    links unten          ==> horizontal Ausrichtung Wert = 3 ,vertikale Ausrichtung Wert =0
        // -    rechts unten         ==> horizontal Ausrichtung Wert = 2 ,vertikale Ausrichtung Wert =0
        //       Einfügepunkt wird gesetzt, wenn
        // -    mitte unten          ==> horizontal Ausrichtung Wert = 1 ,vertikale Ausrichtung Wert =0
        // -    Alle Punkte berechnen, wenn
        // -    middle               ==> horizontal Ausrichtung Wert = 4 ,vertikale Ausrichtung Wert =0
        // -    fit                  ==> horizontal Ausrichtung Wert = 5 ,vertikale Ausrichtung Wert =0
        // bei nicht gesetzten Koordinaten ist das ein Fehler  
        private SiGeoText CreateTextFromDxf(DxfPairList dxf)
        {
            SiGeoText text = new SiGeoText();
            // Layer, color, string, style, size, rotation, slant and both justification codes are
            // optional. Only the coordinates chosen by the justification must exist; without them
            // the text is dropped.
            int pos = dxf.FindKey("8");// Layer
            if (pos >= 0)
                text.Layer = (dxf[pos].val);
            pos = dxf.FindKey("62");// color
            if (pos >= 0)
            {
                text.ColorAcad = SiBase.StringToInt(dxf[pos].val);
            }
            pos = dxf.FindKey("1"); // Text
            if (pos >= 0)
                text.Text = (dxf[pos].val);
            pos = dxf.FindKey("7"); // Textstil
            if (pos >= 0)
                text.TextStyle = (dxf[pos].val);
            pos = dxf.FindKey("40"); // Größe
            if (pos >= 0)
            {
                text.TextSize = SiBase.StringToDouble(dxf[pos].val);
            }
            pos = dxf.FindKey("50"); // Rotation
            if (pos >= 0)
            {
                // The rotation arrives in degrees and passes through SiAngle.RadFromDeg like the
                // arc angles; the slant of code 51 below is handled the same way.
                text.Rotation = SiAngle.RadFromDeg(SiBase.StringToDouble(dxf[pos].val));
            }
            pos = dxf.FindKey("51"); // Neigung (skewing)
            if (pos >= 0)
            {
                text.Inclination = SiAngle.RadFromDeg(SiBase.StringToDouble(dxf[pos].val));
            }
            pos = dxf.FindKey("72"); // hor Justify
            if (pos >= 0)
            {
                // The integer is cast straight to the enum, so the members must carry the DXF
                // numbers for the branches below to match. If code 72 is absent, HorJustified
                // keeps the initial value of SiGeoText.
                text.HorJustified = (SiGeoText.HorJustify)SiBase.StringToInt(dxf[pos].val);
            }
            pos = dxf.FindKey("73"); // vert Justify
            if (pos >= 0)
            {
                // Same cast for the vertical code 73. If it is absent, VerJustified keeps its
                // initial value, and that value decides which branch below runs.
                text.VerJustified = (SiGeoText.VerJustify)SiBase.StringToInt(dxf[pos].val);
            }
            // bei Zeichnungskoordinaten hor und vert Ausrichtung der Textkoordinaten bestimmen
            if (text.VerJustified == SiGeoText.VerJustify.TextVerBase && text.HorJustified == SiGeoText.HorJustify.TextHorLeft)  // links unten
            {
                // Baseline-left text: DXF puts the insertion point in 10/20, and the second point
                // 11/21 is not needed.
                pos = dxf.FindKey("10"); // x
                if (pos >= 0)
                {
                    text.InsertionPoint.X = SiBase.StringToDouble(dxf[pos].val);
                    pos = dxf.FindKey("20"); // y
                    if (pos >= 0)
                    {
                        text.InsertionPoint.Y = SiBase.StringToDouble(dxf[pos].val);
                        return text;
                    }
                }
            }
            else if (text.VerJustified == SiGeoText.VerJustify.TextVerBase && (text.HorJustified == SiGeoText.HorJustify.TextHorFitted || text.HorJustified == SiGeoText.HorJustify.TextHorAligned))  // Startpunkt ist links unten, wird über Skalierung aligned oder gefittet
            {
                // Aligned and fitted text is stretched between two points, so both 10/20 (start)
                // and 11/21 (end) are required; either pair missing gives null.
                pos = dxf.FindKey("10"); // x
                if (pos >= 0)
                { 
                    text.InsertionPoint.X = SiBase.StringToDouble(dxf[pos].val);
                    pos = dxf.FindKey("20"); // y
                    if (pos >= 0)
                    {
                        text.InsertionPoint.Y = SiBase.StringToDouble(dxf[pos].val);
                        pos = dxf.FindKey("11");
                        if (pos >= 0)
                        {
                            text.AlignmentPoint.X = SiBase.StringToDouble(dxf[pos].val);
                            pos = dxf.FindKey("21");
                            if (pos >= 0)
                            {
                                text.AlignmentPoint.Y = SiBase.StringToDouble(dxf[pos].val);
                                return text;
                            }
                        }
                    }
                }
            }
            else // Einfügepunkt ist der Ausrichtungspunkt (11,21), die anderen Positionswerte sind dann nicht relevant
            {
                // All other combinations, e.g. 72 = 1 with 73 = 2 for middle center, anchor the
                // text at 11/21. That point is stored as InsertionPoint, and 10/20 is not read at
                // all.
                pos = dxf.FindKey("11"); // x
                if (pos >= 0)
                {
                    text.InsertionPoint.X = SiBase.StringToDouble(dxf[pos].val);
                    pos = dxf.FindKey("21"); // y
                    if (pos >= 0)
                    {
                        text.InsertionPoint.Y = SiBase.StringToDouble(dxf[pos].val);
                        return text;
                    }
                }
            }
            // Reached only when the coordinates needed by the chosen branch are missing.
            return null;
        }
        // erzeuge einen SiGeoPolyline aus einem Dxf-Dokument
        private SiGeoPolyline CreatePolylineFromDxf(DxfPairList dxf)
        {
            SiGeoPolyline poly = new SiGeoPolyline();
            // Header values are found by lookup: layer, color, constant width 43 and flags 70. The
            // vertices are then read by walking the record in order, because every vertex repeats
            // codes 10, 20 and optionally 42.
            int pos = dxf.FindKey("8");// Layer
            if (pos >= 0)
                poly.Layer = (dxf[pos].val);
            pos = dxf.FindKey("62");// color
            if (pos >= 0)
            {
                poly.ColorAcad = Convert.ToInt32(dxf[pos].val);
            }
            pos = dxf.FindKey("43");// breite
            if (pos >= 0)
            {
                poly.PenWidth = SiBase.StringToDouble(dxf[pos].val);
            }
            pos = dxf.FindKey("70");// geschlossen
            if (pos >= 0)
            {
                // Bit 0 of the flags means closed: 1 and 129 close the polyline, 128 does not.
                if ((Convert.ToInt32(dxf[pos].val) & 1) == 1) // Bit0 ist gesetzt
                    poly.IsClosed = true;
            }
            // The loop stops one pair short, because a 10 in the last pair has no 20 after it. A
            // 10 not directly followed by 20 yields no vertex.
            for (int i = 0; i < dxf.Count - 1; i++)
            {
                SiVertex sv = new SiVertex();
                if (dxf[i].key == "10")
                {   // x
                    sv.X = SiBase.StringToDouble(dxf[i].val);
                    i++;
                    if (i >= dxf.Count) break;
                    if (dxf[i].key == "20")
                    { // y
                        sv.Y = SiBase.StringToDouble(dxf[i].val);
                        i++;
                        // Each end-of-record check adds the vertex read so far before leaving, so
                        // a last vertex without Z or bulge is still kept.
                        if (i >= dxf.Count)
                        {
                            poly.Add(sv);
                            break;// ende
                        }
                        // An optional Z value of code 30 is skipped without being stored.
                        if (dxf[i].key == "30")
                            i++;
                        while (i < dxf.Count && (dxf[i].key == "40" || dxf[i].key == "41"))
                            i++;
                        if (i >= dxf.Count)
                        {
                            poly.Add(sv);
                            break;// ende
                        }
                        // An optional bulge follows the coordinates; without it, Bulge keeps the
                        // initial value of SiVertex.
                        if (dxf[i].key == "42")
                        { // bulge
                            sv.Bulge = SiBase.StringToDouble(dxf[i].val);
                            i++;
                        }
                        if (i >= dxf.Count)
                        {
                            poly.Add(sv);
                            break;// ende
                        }
                        poly.Add(sv);
                        // With codes 10, 20, 42, 10 at indices 0 to 3, i is 3 after the bulge,
                        // drops to 2 here, and the loop's i++ returns it to 3, the next 10.
                        // Without a bulge the same step lands on the pair right after 20.
                        i--;    // eine Zeile zurücksetzen, falls die nächste Koordinate anders ist
                    }
                }
            }
            // A polyline with no complete vertex is dropped.
            if (poly.NumVerts > 0)
                return poly;
            return null;
        }
        // erzeuge einen SiGeoPolyline aus POLYLINE (heavy) und VERTEX-Dxf-Dokumenten
        private SiGeoPolyline CreateHVPolylineFromDxf(DxfPairList hvdxf)
        {
            // The POLYLINE record arrives from DxfExtractEntity with all its VERTEX records inside
            // it, each starting with its own 0/VERTEX pair. Layer, color and flags are therefore
            // looked up on this combined list.
            SiGeoPolyline poly = new SiGeoPolyline();
            int pos = hvdxf.FindKey("8");// Layer
            if (pos >= 0)
                poly.Layer = (hvdxf[pos].val);
            pos = hvdxf.FindKey("62");// color
            if (pos >= 0)
            {
                poly.ColorAcad = Convert.ToInt32(hvdxf[pos].val);
            }
            pos = hvdxf.FindKey("70");// geschlossen
            if (pos >= 0)
            {
                if ((Convert.ToInt32(hvdxf[pos].val) & 1) == 1) // Bit0 ist gesetzt
                    poly.IsClosed = true;
            }
            // Splits the combined list into one pair list per VERTEX. The last vertex runs to the
            // end of the list, because the SEQEND pair ended the polyline record before it could
            // be added.
            List<DxfPairList> allHVVert = ExtractEntityList(hvdxf, "VERTEX");
            for (int i = 0; i < allHVVert.Count; i++)
            {
                DxfPairList vx = allHVVert[i];
                // Takes at most one vertex per VERTEX record: the break after poly.Add leaves the
                // inner loop at the first 10/20 pair found.
                for (int j = 0; j < vx.Count - 1; j++)
                {

                    SiVertex sv = new SiVertex();
                    if (String.Compare(vx[j].key, "10") == 0)
                    {   // x
                        sv.X = SiBase.StringToDouble(vx[j].val);
                        j++;
                        // The j++ above stays in range because the loop condition stops at Count -
                        // 2, which leaves room for the pair after a 10.
                        if (String.Compare(vx[j].key, "20") == 0)
                        { // y
                            sv.Y = SiBase.StringToDouble(vx[j].val);
                            // The guards keep j on the last pair instead of running past it. At
                            // the end, the 20 pair is simply tested again, matches neither 30 nor
                            // 42, and the vertex is added without a bulge.
                            if (j < vx.Count - 1)
                                j++;
                            if (String.Compare(vx[j].key, "30") == 0)
                            {
                                if (j < vx.Count - 1)
                                    j++;
                            }
                            // Start and end width 40 and 41 may stand between the coordinates and
                            // the bulge.
                            while (j < vx.Count - 1 && (String.Compare(vx[j].key, "40") == 0 || String.Compare(vx[j].key, "41") == 0))
                                j++;
                            if (String.Compare(vx[j].key, "42") == 0)
                            { // bulge
                                sv.Bulge = SiBase.StringToDouble(vx[j].val);
                            }
                            poly.Add(sv);
                            break;
                        }
                    }
                }
            }
            if (poly.NumVerts > 0)
                return poly;
            return null;
        }
        // erzeuge einen SiGeoBlockInsert aus einem Dxf-Dokument
        private SiGeoInsert CreateInsertFromDxf(DxfPairList dxf)
        {
            SiGeoInsert insert = new SiGeoInsert();
            // Only 10 and 20 are required. Block name, X scale 41 and rotation 50 are optional,
            // and the scales in codes 42 and 43 are not read.
            int pos = dxf.FindKey("8");// Layer
            if (pos >= 0)
                insert.Layer = dxf[pos].val;
            pos = dxf.FindKey("2"); // Blockname
            if (pos >= 0)
                insert.BlockName = dxf[pos].val;
            pos = dxf.FindKey("41"); // factor
            if (pos >= 0)
            {
                insert.Factor = SiBase.StringToDouble(dxf[pos].val);
            }
            pos = dxf.FindKey("50"); // Rotation
            if (pos >= 0)
            {
                insert.Rotation = SiAngle.RadFromDeg(SiBase.StringToDouble(dxf[pos].val));
            }
            pos = dxf.FindKey("10"); // punkt
            if (pos >= 0)
            {
                insert.InsertionPoint.X = SiBase.StringToDouble(dxf[pos].val);
                pos = dxf.FindKey("20"); // y
                if (pos >= 0)
                {
                    insert.InsertionPoint.Y = SiBase.StringToDouble(dxf[pos].val);
                    return insert;
                }
            }
            return null;
        }
        // extrahiere alle Entities mit dem Namen entName aus der Liste der Gruppenkodes und Werte
        // zurückgegeben wird eine Liste der Entities, jedes als Liste seiner Gruppenkodes und Werte
        private List<DxfPairList> ExtractEntityList(DxfPairList entarr, String entName)
        {
            // Calls DxfExtractEntity repeatedly, each call continuing at the code-0 pair where the
            // previous record ended. The loop ends when a call returns an empty list or does not
            // move i, which keeps it from running forever; an empty input gives an empty list.
            List<DxfPairList> entlist = new List<DxfPairList>();
            int i = 0;
            while (i < entarr.Count)
            {
                int st = i;
                DxfPairList dxf = DxfExtractEntity(entarr, ref i, entName);
                if (i == st || dxf.Count <= 0)
                    break;  // keine Entities gefunden oder ende
                entlist.Add(dxf);
            }
            return entlist;
        }
        // extrahiere ein Entity ab Position start (auf "0" suchen) und Name entityName
        // zurückgegeben wird die Liste der Gruppenkodes und Werte des Entities
        // start zeigt nachher auf die Position des nachfolgenden Gruppenkodes (entweder "0"-Nächstes Entity oder POLYLINE-SEQEND)
        private DxfPairList DxfExtractEntity(DxfPairList entarr, ref int start, String entityName)
        {
            bool ende = false;
            // Searches from start for a code-0 pair whose value equals entityName, ignoring case,
            // and skips every pair before it. It then copies that pair and all following pairs up
            // to the next code-0 pair.
            DxfPairList dxf = new DxfPairList();
            for (int i = start; i < entarr.Count; i++)
            {
                if (String.Compare(entarr[i].key, "0") == 0 && String.Compare(entarr[i].val, entityName, true) == 0)
                {// alle Daten sammeln bis zum Ende, einer neuen Gruppe, dem nächsten gesuchten Namen oder dem SEQEND eines Polylineblocks
                    dxf.Add(entarr[i]);
                    i++;
                    for (; i < entarr.Count; i++)
                    {
                        if (String.Compare(entarr[i].key, "0") == 0)
                        {// Marke für neue Gruppe oder den SEQEND gefunden
                            // For POLYLINE, the 0/VERTEX pairs do not end the record. They are
                            // copied along with their data, so the record grows until SEQEND or
                            // any other code-0 pair.
                            if (entityName == "POLYLINE" && entarr[i].val == "VERTEX")
                                ;// weitermachen, da wir polylines sammeln
                            else
                            {
                                ende = true;
                                break;
                            }
                        }
                        dxf.Add(entarr[i]);
                    }
                }
                // start is left on the ending code-0 pair, not past it, because that pair may
                // already begin the next record of the same type. With no match, start ends at
                // Count - 1 and the result is empty; when the record runs to the end of the list,
                // start becomes Count.
                start = i;
                if (ende)
                    break;
            }
            return dxf;
        }

        // Textsuche im String-Array
        // ix wird als Zähler auf die nächste Zeile gesetzt 
        // zurückgegeben wird eine Liste alle Entities (jedes zwischen 0...0 z.B.LINE, ARC, CIRCLE etc.)
        public static DxfPairList DxfExtractEntities(String[] strarr, ref int ix)
        {
            DxfPairList entetlist = new DxfPairList();
            for (int i = 0; i < strarr.Length - 4; i++)
            {
                String key = strarr[i].Trim();
                String val = strarr[i + 1].Trim();
                String val2 = strarr[i + 2].Trim();
                String val3 = strarr[i + 3].Trim();
                if (String.Compare(key, "0") == 0 && String.Compare(val, "SECTION") == 0 && String.Compare(val2, "2") == 0 && String.Compare(val3, "ENTITIES") == 0)
                {
                    // gefunden, alle Entity-Marken suchen bis "0" -NächsteSektion- kommt (ENDSEC)
                    i += 4;
                    // ix receives the index of the first pair after the header.
                    ix = i;
                    // Reads two lines at a time until 0/ENDSEC, which is not added. If ENDSEC
                    // never comes, reading stops once i reaches Length - 4. After the break the
                    // outer search resumes, so a second ENTITIES section would be appended to the
                    // same list.
                    for (; i < strarr.Length - 4; i += 2)
                    {
                        key = strarr[i].Trim();
                        val = strarr[i + 1].Trim();
                        if (String.Compare(key, "0") == 0 && String.Compare(val, "ENDSEC") == 0)
                            break; // Ende der Entities
                        DxfPair entwert = new DxfPair(key, val);
                        entetlist.Add(entwert);
                    }
                }
            }
            // An empty list means no ENTITIES section header was found.
            return entetlist;
        }
        // extrahiere alle Bloecke aus der Liste der gesammelten Strings (ohne den Kopf des Entities)
        // zurückgegeben wird die gefilterte Liste der Gruppenkodes und Werte (lediglich der vorstehende Zähler wird unterdrückt)
        public static DxfPairList DxfExtractBlocks(String[] strarr, ref int ix)
        {
            DxfPairList entetlist = new DxfPairList();
            // Same scan as DxfExtractEntities, but for the BLOCKS header. Every pair between the
            // header and ENDSEC is kept, including the 0/BLOCK and 0/ENDBLK markers that
            // ExtractEntityList later uses to split records.
            for (int i = 0; i < strarr.Length - 4; i++)
            {
                String key = strarr[i].Trim();
                String val = strarr[i + 1].Trim();
                String val2 = strarr[i + 2].Trim();
                String val3 = strarr[i + 3].Trim();
                if (String.Compare(key, "0") == 0 && String.Compare(val, "SECTION") == 0 && String.Compare(val2, "2") == 0 && String.Compare(val3, "BLOCKS") == 0)
                {
                    // gefunden, alle Entity-Marken suchen bis "0" -NächsteSektion- kommt (ENDSEC)
                    i += 4;
                    // ix receives the index of the first pair after the BLOCKS header.
                    ix = i;
                    for (; i < strarr.Length - 4; i += 2)
                    {
                        key = strarr[i].Trim();
                        val = strarr[i + 1].Trim();
                        if (String.Compare(key, "0") == 0 && String.Compare(val, "ENDSEC") == 0)
                            break; // Ende der Entities
                        DxfPair entwert = new DxfPair(key, val);
                        entetlist.Add(entwert);
                    }
                }
            }
            return entetlist;
        }
        // extrahiere alle Tabellen aus der Liste der gesammelten Strings (ohne den Kopf des Entities)
        // zurückgegeben wird die gefilterte Liste der Gruppenkodes und Werte (lediglich der vorstehende Zähler wird unterdrückt)
        public static DxfPairList DxfExtractTables(String[] strarr, ref int ix)
        {
            DxfPairList entetlist = new DxfPairList();
            // Same scan for the TABLES header. The pairs are kept in file order, including the
            // 0/TABLE and 0/ENDTAB wrappers, so the records can be picked out by name afterwards.
            for (int i = 0; i < strarr.Length - 4; i++)
            {
                String key = strarr[i].Trim();
                String val = strarr[i + 1].Trim();
                String val2 = strarr[i + 2].Trim();
                String val3 = strarr[i + 3].Trim();
                if (String.Compare(key, "0") == 0 && String.Compare(val, "SECTION") == 0 && String.Compare(val2, "2") == 0 && String.Compare(val3, "TABLES") == 0)
                {
                    // gefunden, alle Entity-Marken suchen bis "0" -NächsteSektion- kommt (ENDSEC)
                    i += 4;
                    // ix receives the index of the first pair after the TABLES header.
                    ix = i;
                    for (; i < strarr.Length - 4; i += 2)
                    {
                        key = strarr[i].Trim();
                        val = strarr[i + 1].Trim();
                        if (String.Compare(key, "0") == 0 && String.Compare(val, "ENDSEC") == 0)
                            break; // Ende der Entities
                        DxfPair entwert = new DxfPair(key, val);
                        entetlist.Add(entwert);
                    }
                }
            }
            return entetlist;
        }
    }
}
