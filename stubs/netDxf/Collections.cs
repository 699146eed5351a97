// Stand-in for the netDxf package (not served by any registry): the layer table and the entity list
// of a drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using netDxf.Entities;
using netDxf.Tables;

namespace netDxf.Collections
{
    public class Layers : IEnumerable<Layer>
    {
        readonly Dictionary<string, Layer> _layers = new Dictionary<string, Layer>(StringComparer.OrdinalIgnoreCase);

        public Layer this[string name] => _layers.TryGetValue(name, out var layer) ? layer : null;
        public bool Contains(string name) => _layers.ContainsKey(name);
        public bool Remove(string name) => name != "0" && _layers.Remove(name);

        /// <summary>Adds the layer unless one of that name exists; returns the layer held.</summary>
        public Layer Add(Layer layer)
        {
            if (!_layers.TryGetValue(layer.Name, out var held))
                _layers[layer.Name] = held = layer;
            return held;
        }

        public IEnumerator<Layer> GetEnumerator() => _layers.Values.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DrawingEntities
    {
        readonly List<EntityObject> _entities = new List<EntityObject>();
        readonly Layers _layers;

        internal DrawingEntities(Layers layers) { _layers = layers; }

        public IEnumerable<EntityObject> All => _entities;
        public IEnumerable<Polyline2D> Polylines2D => _entities.OfType<Polyline2D>();
        public IEnumerable<Polyline3D> Polylines3D => _entities.OfType<Polyline3D>();
        public IEnumerable<Line> Lines => _entities.OfType<Line>();
        public IEnumerable<Point> Points => _entities.OfType<Point>();
        public IEnumerable<Text> Texts => _entities.OfType<Text>();
        public IEnumerable<MText> MTexts => _entities.OfType<MText>();

        /// <summary>Adds the entity; its layer joins the drawing's layer table (a layer of the same name there wins).</summary>
        public void Add(EntityObject entity)
        {
            entity.Layer = _layers.Add(entity.Layer);
            _entities.Add(entity);
        }

        public bool Remove(EntityObject entity) => _entities.Remove(entity);
    }
}
