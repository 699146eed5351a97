/*
 * Collects the records of one track export and turns them into text lines. Callers fill Header and
 * HeaderExtended directly, pass polylines to SetExportPolyLines and a geometry source to
 * SetMiniTrack, then enumerate Export. Export checks every record, copies the header's DB_NR and
 * CADIS_NR into all other records, and yields lines in a fixed order: header, extended header,
 * mini-track chunks, vertices, then connections. This class owns the three lists, and each setter
 * clears its lists before refilling them, so a second call keeps only the last input.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ValraVan.LiraExport.RecordTypes;
using ZalvaVia;

namespace ValraVan.LiraExport
{
    public class LueExport
    {
        private readonly List<Rt3003> _saMiniTrack;
        private readonly List<Rt4003> _saVertices;
        private readonly List<Rt5003> _saConnections;

        public LueExport()
        {
            Header = new Rt1003();
            HeaderExtended = new Rt2603();

            _saMiniTrack = new List<Rt3003>();
            _saVertices = new List<Rt4003>();
            _saConnections = new List<Rt5003>();
        }

        public Rt1003 Header { get; }
        public Rt2603 HeaderExtended { get; }
        public Bitmap HybridImage { get; set; }

        /// <summary>
        /// Vertex and connection numbers run on across all polylines, so the second of two
        /// three-vertex polylines gets vertices 4 to 6. ToArray must run before AddRange, because
        /// vertex numbering starts from _saVertices.Count when the records are built. The header
        /// counts are updated at the end to match the lists.
        /// </summary>
        public void SetExportPolyLines(List<SiGeoPolyline> exportPolyLines)
        {
            _saVertices.Clear();
            _saConnections.Clear();

            foreach (var exportPolyLine in exportPolyLines)
            {
                var rt4003s = CreateVertexRecords(exportPolyLine.VertexList).ToArray();
                var rt5003S = CreateConnectionRecords(rt4003s, exportPolyLine.IsClosed);
                _saVertices.AddRange(rt4003s);
                _saConnections.AddRange(rt5003S);
            }

            Header.AnzPkte = _saVertices.Count;
            Header.AnzVerb = _saConnections.Count;
        }

        /// <summary>
        /// Chunks are numbered from 1 in their order. The Select is lazy, so the numbers are handed
        /// out when AddRange enumerates it after the Clear.
        /// </summary>
        public void SetMiniTrack(IMiniTrackFactory trackFactory, double internalStation)
        {
            var miniTrack = trackFactory.CreateMiniTrack(internalStation);
            var chunks = trackFactory.Chunks(miniTrack, Rt3003.MiniTrackStringLength).ToArray();

            var index = 1;
            var records = chunks.Select(trackChunk => new Rt3003(index++, trackChunk));
            _saMiniTrack.Clear();
            _saMiniTrack.AddRange(records);
        }

        /// <summary>
        /// Stops at the first failure. An empty mini-track, vertex or connection list, or a null
        /// HybridImage, throws InvalidOperationException.
        /// </summary>
        public void Validate()
        {
            Header.Validate();
            HeaderExtended.Validate();
            if (!_saMiniTrack.Any()) throw new InvalidOperationException("Minitrack not set");
            _saMiniTrack.ForEach(f => f.Validate());
            if (!_saVertices.Any()) throw new InvalidOperationException("No vertices set");
            _saVertices.ForEach(f => f.Validate());
            if (!_saConnections.Any()) throw new InvalidOperationException("no connections set");
            _saConnections.ForEach(f => f.Validate());
            if (HybridImage == null) throw new InvalidOperationException("hybrid image not set");
        }

        /// <summary>
        /// Only records present at call time are stamped, so this must run after both setters. The
        /// header's CADIS_NR becomes LFD_NR of the extended header and LFD_PROF of every other
        /// record.
        /// </summary>
        public void SetDbNrAndCadisNr()
        {
            var dbNr = Header.DbNr;
            var lfdNr = Header.CadisNr;

            HeaderExtended.DbNr = dbNr;
            HeaderExtended.LfdNr = lfdNr;

            foreach (var record in _saMiniTrack)
            {
                record.DbNr = dbNr;
                record.LfdProf = lfdNr;
            }

            foreach (var record in _saVertices)
            {
                record.DbNr = dbNr;
                record.LfdProf = lfdNr;
            }

            foreach (var record in _saConnections)
            {
                record.DbNr = dbNr;
                record.LfdProf = lfdNr;
            }
        }

        public IEnumerable<string> Export()
        {
            return Export(true, true);
        }
        
        /// <summary>
        /// This is an iterator: validation and numbering run on the first MoveNext, not when Export
        /// is called. Exceptions therefore appear during enumeration, and enumerating twice repeats
        /// both steps.
        /// </summary>
        public IEnumerable<string> Export(bool validate, bool setDbNrAndCadisNr)
        {
            if (validate) Validate();
            if(setDbNrAndCadisNr) SetDbNrAndCadisNr();

            yield return Header.StringValue;
            yield return HeaderExtended.StringValue;
            foreach (var record in _saMiniTrack) yield return record.StringValue;
            foreach (var record in _saVertices) yield return record.StringValue;
            foreach (var record in _saConnections) yield return record.StringValue;
        }

        private IEnumerable<Rt4003> CreateVertexRecords(IEnumerable<SiVertex> vertices)
        {
            // Numbering starts after the vertices already stored from earlier polylines. The
            // counter is captured by the lazy Select, so enumerating the result a second time
            // would continue counting from where the first pass stopped.
            var index = _saVertices.Count + 1;
            return vertices.Select(vertex => new Rt4003(index++, vertex.X, vertex.Y));
        }

        private IEnumerable<Rt5003> CreateConnectionRecords(Rt4003[] vertices, bool closed)
        {
            var n = vertices.Length;
            // Fewer than two vertices give no connections, even for a closed polyline.
            if (n < 2) yield break;

            // This line runs on the first MoveNext, inside AddRange in SetExportPolyLines, before
            // any of these records are added, so numbering continues from the earlier polylines.
            var index = _saConnections.Count + 1;
            for (var i = 1; i < n; i++) yield return new Rt5003(index++, vertices[i - 1].LfdNr, vertices[i].LfdNr);
            // The closing edge runs from the last vertex back to the first. For vertices 1, 2 and
            // 3 the edges are 1-2, 2-3 and 3-1; with two vertices it gives 1-2 and 2-1.
            if (closed)
                yield return new Rt5003(index, vertices[n - 1].LfdNr, vertices[0].LfdNr);
        }
    }
}
