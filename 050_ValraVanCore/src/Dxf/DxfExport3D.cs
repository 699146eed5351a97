/*
 * Collects cross-section drawings and writes them as one 3D DXF file. Each Add call registers the
 * section's layers. It then either writes the section's collision outlines straight into model
 * space as transformed lines and points, or, by default, draws the section's local track once and
 * wraps the section's objects in a block inserted at the track centre. Every path that emits
 * entities updates a shared per-layer entity count. Save relies on that count to refuse an empty
 * export and to drop layers nothing was drawn on, then aims the view along the first section's
 * track, so Add must run before Save.
 */
namespace ValraVan.Core.Dxf
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using ValraVan.Core.Extensions;

    using IxMilia.Dxf;
    using IxMilia.Dxf.Blocks;
    using IxMilia.Dxf.Entities;

    using ZalvaVia;

    using Brimeto.Rw.Core;
    using Brimeto.Rw.Core.Track;
    using Brimeto.Rw.Core.Track.Geometry;
    using Brimeto.Rw.Core.VectorMath;

    public class DxfExport3D
    {
        /// <summary>
        /// Number of counted entities per layer name. UpdateLayerCount and DrawTrack fill it; Save
        /// reads it to reject an empty export, and RemoveEmptyLayers reads it to decide which
        /// layers survive.
        /// </summary>
        private readonly Dictionary<string, int> _layerCount;
        /// <summary>
        /// Local tracks already drawn, compared with Equals, so each distinct track gets its rail
        /// and centre polylines only once, however many sections share it.
        /// </summary>
        private readonly List<LocalBSplineTrack> _localTracks;
        /// <summary>
        /// Track info of the first added section; later sections never replace it, and it fixes the
        /// view direction and target written on save.
        /// </summary>
        private ITrackInfo _mainInfo;

        public DxfExport3D(bool autoCadCompatible)
        {
            AutoCadCompatible = autoCadCompatible;
            _layerCount = new Dictionary<string, int>();
            _localTracks = new List<LocalBSplineTrack>();

            this.Dxf = CreateDxfFile();
        }

        /// <summary>
        /// Builds an empty R2013 drawing in metres with three decimal places. The header and the
        /// STANDARD dimension style are both set to decimal units and three-place tolerances, so
        /// dimensions read alike whichever one a reader consults.
        /// </summary>
        private static DxfFile CreateDxfFile()
        {
            var result = new DxfFile();

            var header = result.Header;
            header.SetDefaults();

            header.Version = DxfAcadVersion.R2013;
            header.DrawingUnits = DxfDrawingUnits.Metric;
            header.UnitFormat = DxfUnitFormat.Decimal;
            header.DefaultDrawingUnits = DxfUnits.Meters; // DXF Einheiten

            header.UnitPrecision = 3;

            // Single throws unless the default drawing holds exactly one style named STANDARD, in
            // any letter case.
            var dimStyle = result.DimensionStyles.Single(s => s.Name.Equals("STANDARD", StringComparison.OrdinalIgnoreCase));

            // Minuten und Sekunden auf 3 Stellen erweitern (1,234.567)
            header.DimensionUnitFormat = DxfUnitFormat.Decimal;
            dimStyle.DimensionUnitFormat = DxfUnitFormat.Decimal;

            // Nicht-Winkel auf Dezimalzahl einstellen (1,234.567)
            header.DimensionNonAngularUnits = DxfNonAngularUnits.Decimal;
            dimStyle.DimensionNonAngularUnits = DxfNonAngularUnits.Decimal;

            // Toleranzen auf 3 Stellen setzen
            header.DimensionToleranceDecimalPlaces = 3; // 0.000
            dimStyle.DimensionToleranceDecimalPlaces = 3; // 0.000

            // Unit-Toleranzen auf 3 Stellen setzen
            header.DimensionUnitToleranceDecimalPlaces = 3; // 0.000
            dimStyle.DimensionUnitToleranceDecimalPlaces = 3; // 0.000

            header.UseAlternateDimensioning = false;
            dimStyle.UseAlternateDimensioning = false;

            // Only layers present in the freshly created file get the standard weight here; layers
            // added later get it in EnsureLayers.
            foreach (var layer in result.Layers)
            {
                layer.LineWeight = DxfLineWeight.Standard;
            }

            return result;
        }

        public bool AutoCadCompatible { get; }

        public DxfFile Dxf { get; set; }

        /// <summary>
        /// Returns the type's default value; every section translation and every track vertex is
        /// taken relative to it, so all parts of the drawing share one reference point.
        /// </summary>
        public Point3D Offset => default;

        /// <summary>
        /// Processes one section, and the order matters. The first section's track info is kept for
        /// the viewport, and layers are ensured before any entity is counted. In AutoCAD-compatible
        /// mode only the collision outlines are written, so neither tracks nor blocks appear.
        /// </summary>
        public void Add(DxfExport3DSection section)
        {
            if (_mainInfo == null)
            {
                _mainInfo = section.TrackInfo;
            }

            if (!AutoCadCompatible)
            {
                var localTrack = section.MainTrack.LocalTrack;
                // Linear scan with Equals: with n tracks already drawn, each Add makes up to n
                // comparisons.
                if (_localTracks.All(a => !a.Equals(localTrack)))
                {
                    _localTracks.Add(localTrack);
                    DrawTrack(localTrack);
                }
            }

            EnsureLayers(section.LayerList);

            if (AutoCadCompatible)
            {
                // The rotation turns section coordinates into the track's right/forward/up frame
                // and the translation moves them to the track centre, so the lines sit directly in
                // model space without a block.
                var transform = new AffineTransform3D(section.GetRotation(), section.GetTranslation(Offset));
                var collisionPolyLines = section.EnumerateCollisions();
                // Enumeration is lazy: collisions are filtered and transformed only as this loop
                // pulls them, and each emitted line and point is counted on its own layer.
                foreach (var entity in ToLinesAndPoints(collisionPolyLines, transform))
                {
                    this.Dxf.Entities.Add(entity);
                    UpdateLayerCount(entity);
                }

                return;
            }

            // Block entities get only the rotation; the insert below supplies the translation, so
            // the block geometry stays around the section's own origin.
            var block = CreateBlock(section.ObjectList, section.Name, section.GetRotation());
            this.Dxf.Blocks.Add(block);
            // Each block is paired with a block record of the same name.
            this.Dxf.BlockRecords.Add(new DxfBlockRecord(block.Name));

            // Same translation as in the AutoCAD-compatible path, applied here as the insert
            // location instead of being baked into the vertices.
            var offset = section.GetTranslation(Offset);

            var insert = new DxfInsert
            {
                Name = block.Name,
                Location = new DxfPoint(offset.X, offset.Y, offset.Z),
            };
            this.Dxf.Entities.Add(insert);
        }

        /// <summary>
        /// Writes the drawing. Only the entities inside blocks, collision lines and points, and
        /// track polylines are counted; blocks and inserts themselves are not.
        /// </summary>
        public void Save(string filename)
        {
            // A count exists only after Add has emitted at least one entity, which also guarantees
            // _mainInfo is set for DefineActiveViewPort.
            if (_layerCount.Count == 0)
            {
                throw new InvalidDataException(@"no cross-sections were added (empty export)");
            }

            // Layer clean-up runs before Normalize and before the viewport is set, so the written
            // file lists only layers something was drawn on.
            RemoveEmptyLayers();
            this.Dxf.Normalize();
            DefineActiveViewPort();

            using (var stream = File.Create(filename))
            {
                this.Dxf.Save(stream, true);
            }
        }

        /// <summary>
        /// Looks along the first section's track, with the view direction set to the negated
        /// forward vector. The target is a point 1.8 above the track centre in Z, and the window is
        /// 20 units high and square.
        /// </summary>
        private void DefineActiveViewPort()
        {
            var viewport = this.Dxf.ActiveViewPort;
            var direction = -_mainInfo.DirectionForward;
            viewport.ViewDirection = new DxfVector(direction.X, direction.Y, direction.Z);

            var target = _mainInfo.TrackCenter + new Vector3D(0, 0, 1.8);
            viewport.TargetViewPoint = new DxfPoint(target.X, target.Y, target.Z);

            viewport.ViewHeight = 20; // Höhe trk von Bildschirm (lock)  trk
            viewport.ViewPortAspectRatio = 1.000;
        }

        /// <summary>
        /// Adds each section layer not yet in the drawing, using UserName when Name is null. Blank
        /// names are skipped. A name already present (ordinal, case-sensitive) keeps its first
        /// definition, so later sections cannot change its colour or on/off state.
        /// </summary>
        private void EnsureLayers(SiLayerList layers)
        {
            foreach (var layer in layers)
            {
                var name = layer.Name ?? layer.UserName;
                if (string.IsNullOrWhiteSpace(name))
                {
                    continue;
                }

                var match = this.Dxf.Layers.Any(a => string.Equals(a.Name, name));
                if (match)
                {
                    continue;
                }

                // The RGB colour is reduced to the nearest index colour of the default palette.
                var color = DxfColorHelpers.GetClosestDefaultIndexColor(layer.ColorR, layer.ColorG, layer.ColorB);
                var addLayer = new DxfLayer(name, color) { IsLayerOn = layer.IsOn };
                addLayer.LineWeight.SetStandard();
                this.Dxf.Layers.Add(addLayer);
            }
        }

        /// <summary>
        /// Deletes every layer with no counted entity. It then throws if any counted layer name has
        /// no layer definition, meaning an entity's layer came from neither a section's layer list
        /// nor the default drawing.
        /// </summary>
        private void RemoveEmptyLayers()
        {
            // ToArray snapshots the matches so the layer collection is not changed while it is
            // being enumerated.
            foreach (var match in this.Dxf.Layers.Where(w => !_layerCount.ContainsKey(w.Name)).ToArray())
            {
                this.Dxf.Layers.Remove(match);
            }

            var unmatched = _layerCount.Keys.Where(w => this.Dxf.Layers.All(a => a.Name != w)).ToArray();
            if (unmatched.Length > 0)
            {
                throw new InvalidDataException(@"Excess layers: " + string.Join(@", ", unmatched));
            }
        }

        /// <summary>
        /// Wraps one section's objects in a block on layer 0. Each object is rotated into 3D and
        /// counted on its own layer, while unsupported object types are skipped and not counted.
        /// </summary>
        private DxfBlock CreateBlock(SiGeoObjectList objects, string uniqueName, Matrix3D rotation)
        {
            var result = new DxfBlock
            {
                Layer = "0",
                Name = uniqueName, // Jeder Block (Querprofil) braucht einen eigenen eindeutigen Namen
                Description = uniqueName,
            };

            foreach (var o in objects)
            {
                var entity = ToDxfEntity(o, rotation);
                if (entity == null)
                {
                    continue;
                }

                result.Entities.Add(entity);
                UpdateLayerCount(entity);
            }

            return result;
        }

        /// <summary>
        /// Dispatches on GeoType to the matching conversion; any other type yields null, which
        /// CreateBlock drops.
        /// </summary>
        private static DxfEntity ToDxfEntity(SiGeoObject geoObject, Matrix3D rotation)
        {
            switch (geoObject.GeoType)
            {
                case SiGeoObject.ObjType.Point:
                    return ((SiGeoPoint)geoObject).ToDxf3D(rotation);
                case SiGeoObject.ObjType.Line:
                    return ((SiGeoLine)geoObject).ToDxf3D(rotation);
                case SiGeoObject.ObjType.Polyline:
                    return ((SiGeoPolyline)geoObject).ToDxf3D(rotation);
                case SiGeoObject.ObjType.Arc:
                    return ((SiGeoArc)geoObject).ToDxf3D(rotation);
                case SiGeoObject.ObjType.Circle:
                    return ((SiGeoCircle)geoObject).ToDxf3D(rotation);
                case SiGeoObject.ObjType.Text:
                    return ((SiGeoText)geoObject).ToDxf3D(rotation);
                case SiGeoObject.ObjType.Dimension:
                    return ((SiGeoDimension)geoObject).ToDxf3D(rotation);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Flattens all collision polylines into one lazy sequence.
        /// </summary>
        private IEnumerable<DxfEntity> ToLinesAndPoints(IEnumerable<SiGeoPolyline> collisionPolyLines, AffineTransform3D transform)
        {
            foreach (var polyline in collisionPolyLines)
            {
                foreach (var entity in ToLinesAndPoints(polyline, transform))
                {
                    yield return entity;
                }
            }
        }

        /// <summary>
        /// Turns one polyline into plain segments and points. Each vertex (x, y) becomes the
        /// transform applied to (x, 0, y), so x runs along the track's right axis and y along its
        /// up axis. For example, 4 vertices yield 3 lines followed by 4 points, a single vertex
        /// yields only its point, and null yields nothing.
        /// </summary>
        private IEnumerable<DxfEntity> ToLinesAndPoints(SiGeoPolyline polyline, AffineTransform3D transform)
        {
            if (polyline == null)
            {
                yield break;
            }

            var vertices = new List<Point3D>(polyline.NumVerts);
            foreach (var siVertex in polyline.VertexList)
            {
                var v = transform * new Point3D(siVertex.X, 0, siVertex.Y);
                vertices.Add(v);
            }

            var layer = polyline.Layer;
            // Colour and weight follow the layer, so the layer definition controls appearance.
            var lineWeight = DxfLineWeight.ByLayer.Value;
            var color = DxfColor.ByLayer;

            // Starting at 1 pairs each vertex with its predecessor.
            for (var i = 1; i < vertices.Count; i++)
            {
                var p0 = vertices[i - 1];
                var p1 = vertices[i];
                var line = new DxfLine(new DxfPoint(p0.X, p0.Y, p0.Z), new DxfPoint(p1.X, p1.Y, p1.Z))
                {
                    Layer = layer,
                    Color = color,
                    LineweightEnumValue = lineWeight,
                };
                yield return line;
            }

            // Every vertex is also emitted as a point, after all lines of this polyline.
            foreach (var p in vertices)
            {
                var point = new DxfModelPoint(new DxfPoint(p.X, p.Y, p.Z))
                {
                    Layer = layer,
                    Color = color,
                    LineweightEnumValue = lineWeight,
                };
                yield return point;
            }
        }

        /// <summary>
        /// Counts one entity on its layer, starting a new entry at 1.
        /// </summary>
        private void UpdateLayerCount(DxfEntity entity)
        {
            if (_layerCount.TryGetValue(entity.Layer, out var value))
            {
                _layerCount[entity.Layer] = value + 1;
            }
            else
            {
                _layerCount[entity.Layer] = 1;
            }
        }

        /// <summary>
        /// Samples the local track at linearized knot values spaced to the same length in all
        /// paths. It writes three 3D polylines on layer 0: left rail inner edge, track centre and
        /// right rail inner edge. They count as 3 entities on layer 0; their vertices are not
        /// counted.
        /// </summary>
        private void DrawTrack(LocalBSplineTrack track)
        {
            var values = track.ComputeLinearizedKnotValues(LinearizationMode.SameLengthInAllPaths);

            var layerLeft = new List<DxfVertex>();
            var layerSymmetry = new List<DxfVertex>();
            var layerRight = new List<DxfVertex>();

            foreach (var value in values)
            {
                var info = track.EvaluateAtParametric(value);

                layerLeft.Add(CreateVertex(info.LeftRailAtInnerEdge - this.Offset));
                layerSymmetry.Add(CreateVertex(info.TrackCenter - this.Offset));
                layerRight.Add(CreateVertex(info.RightRailAtInnerEdge - this.Offset));
            }

            const string layer = "0";
            this.Dxf.Entities.Add(CreatePolyline(layerLeft, layer));
            this.Dxf.Entities.Add(CreatePolyline(layerSymmetry, layer));
            this.Dxf.Entities.Add(CreatePolyline(layerRight, layer));

            // Anzahl erhöhen
            if (_layerCount.TryGetValue(layer, out var value1))
            {
                _layerCount[layer] = value1 + 3;
            }
            else
            {
                _layerCount[layer] = 3;
            }
        }

        private static DxfVertex CreateVertex(Point3D p)
        {
            return new DxfVertex(new DxfPoint(p.X, p.Y, p.Z));
        }

        /// <summary>
        /// Marks each vertex as a 3D polyline vertex on the given layer, and ends the vertex list
        /// with a SEQEND, as DXF requires after a polyline's vertices.
        /// </summary>
        private static DxfPolyline CreatePolyline(List<DxfVertex> vertices, string layer)
        {
            foreach (var vertex in vertices)
            {
                vertex.Layer = layer;
                vertex.Is3DPolylineVertex = true;
            }

            var polyline = new DxfPolyline(vertices, new DxfSeqend())
            {
                Layer = layer,
                Color = DxfColor.ByLayer,
                LineweightEnumValue = DxfLineWeight.ByLayer.Value,
                Is3DPolyline = true,
            };
            return polyline;
        }
    }
}
