/*
 * Keeps polygon vertices in a circular doubly linked list for ear clipping. Each node caches the
 * sign of its local turn (signed area of prev, self, next) and recomputes it whenever a link
 * setter runs, so after any removal the neighbours' reflex status is current. Polygon2DNodeList
 * builds the ring, tracks First, Last and Count, and removes nodes by relinking neighbours through
 * those setters.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Brimeto.Rw.Core.VectorMath.Geometry
{
    internal sealed class Polygon2DNode
    {
        /// <summary>
        /// Orientation of the whole polygon (-1, 0 or +1), fixed at creation; a vertex is reflex
        /// when its own turn has the other sign.
        /// </summary>
        private readonly int _polygonDirection;
        
        private Polygon2DNode _prev;
        private Polygon2DNode _next;

        internal Polygon2DNode(int index, Point2D point, int polygonDirection)
        {
            _polygonDirection = polygonDirection;

            Index = index;
            Point = point;
        }

        public int Index { get; }

        public Point2D Point { get; }

        public Polygon2DNode Prev
        {
            get => _prev;
            
            // Detaches the old predecessor's forward link, links both directions, then recomputes
            // the turn of this node and of the new neighbour. Assigning the node to itself clears
            // the link instead.
            internal set
            {
                _prev?.SetNext(null);
                SetPrev(ReferenceEquals(this, value) ? null : value);

                UpdateVertexDirection();
                value?.UpdateVertexDirection();
            }
        }

        public Polygon2DNode Next
        {
            get => _next;

            // Mirror of the Prev setter: detaches the old successor, links both ways and
            // recomputes both turns.
            internal set
            {
                _next?.SetPrev(null);
                SetNext(ReferenceEquals(this, value) ? null : value);

                UpdateVertexDirection();
                value?.UpdateVertexDirection();
            }
        }

        /// <summary>
        /// False whenever either sign is zero (an unlinked end, a collinear vertex, or a polygon
        /// without orientation). In a counterclockwise polygon (+1), a vertex whose triangle has
        /// negative signed area is reflex.
        /// </summary>
        public bool IsReflexVertex => _polygonDirection != Direction && Direction != 0 && _polygonDirection != 0;

        public int Direction { get; private set; }
        

        /// <summary>
        /// Links both sides without detaching or recomputing; the public setters add those steps. A
        /// node with the same Index is refused, which stops a node from linking to itself.
        /// </summary>
        private void SetPrev(Polygon2DNode x)
        {
            if (x != null)
            {
                if (x.Index == Index)
                {
                    throw new InvalidOperationException();
                }
                x._next = this;
            }
            _prev = x;
        }
        
        private void SetNext(Polygon2DNode x)
        {
            if (x != null)
            {
                if (x.Index == Index)
                {
                    throw new InvalidOperationException();
                }
                x._prev = this;
            }
            _next = x;
        }

        private void UpdateVertexDirection()
        {
            var a = _prev;
            var c = _next;

            // Direction stays 0 while a neighbour is missing, for example while the ring is still
            // being built.
            if (a == null || c == null)
            {
                Direction = 0;
                return;
            }

            var area = Triangle2D.SignedArea(a.Point, Point, c.Point);
            Direction = Math.Sign(area);
        }

        public override string ToString()
        {
            return Index.ToString();
        }
    }
    
    internal sealed class Polygon2DNodeList
    {
        /// <summary>
        /// Links each new node to the previous one, then closes the ring from Last to First, which
        /// gives the two end nodes their first nonzero turns.
        /// </summary>
        public Polygon2DNodeList(Polygon2D polygon)
        {
            if (polygon == null)
            {
                throw new ArgumentNullException(nameof(polygon));
            }

            var vertices = polygon.Vertices;
            var verticesLength = vertices.Length;

            // Empty input leaves Count at 0 and First null, so Nodes yields nothing.
            if (verticesLength == 0)
            {
                return;
            }

            Count = verticesLength;
            IsCounterClockwise = polygon.IsCounterClockwise;

            var polygonDirection = polygon.Direction;

            // create nodes and link with prev and next to form an closed linked list
            Polygon2DNode c = null;

            for (var n = 0; n < verticesLength; n++)
            {
                var v = new Polygon2DNode(n, vertices[n], polygonDirection);

                if (c != null)
                {
                    v.Prev = c;
                }

                c = v;

                if (n == 0)
                {
                    First = v;
                }

                if (n == verticesLength - 1)
                {
                    Last = v;
                    Last.Next = First;
                }
            }
        }

        public bool IsCounterClockwise { get; }

        public int Count { get; private set; }

        public Polygon2DNode First { get; private set; }

        public Polygon2DNode Last { get; private set; }

        public IEnumerable<Polygon2DNode> Nodes
        {
            get
            {
                var current = First;

                if (current == null)
                {
                    yield break;
                }

                // Walks exactly Count steps from First rather than stopping when it wraps around,
                // so Count must match the ring length.
                for (var i = 0; i < Count; ++i)
                {
                    yield return current;
                    current = current.Next;
                }
            }
        }

        /// <summary>
        /// The node is assumed to belong to this list; it is not checked.
        /// </summary>
        public void Remove(Polygon2DNode node)
        {
            if (null == node || First == null)
            {
                return;
            }

            // update the first node if necessary
            if (ReferenceEquals(node, First))
            {
                RemoveFirst();
                return;
            }

            // update the last node if necessary
            if (ReferenceEquals(node, Last))
            {
                RemoveLast();
                return;
            }

            var prev = node.Prev;
            var next = node.Next;

            // Relinking around the node through the setter recomputes both neighbours' turns and
            // clears the back link between the removed node and prev.
            prev.Next = next;
            Count--;
        }

        public void RemoveFirst()
        {
            if (Count == 0)
            {
                return;
            }

            if (Count == 1)
            {
                RemoveFinalNode();
                return;
            }

            // Advancing First and linking it back to Last keeps the ring closed; with one node
            // left the list is cleared instead.
            First = First.Next;
            First.Prev = Last;

            Count--;
        }
        
        public void RemoveLast()
        {
            if (Count == 0)
            {
                return;
            }

            if (Count == 1)
            {
                RemoveFinalNode();
                return;
            }

            Last = Last.Prev;
            Last.Next = First;

            Count--;
        }

        private void RemoveFinalNode()
        {
            First = null;
            Last = null;
            Count = 0;
        }

        /// <summary>
        /// returns a graphical indicator to see how our algorithm delete our vertex and each one gets tested 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Prints Count, then each index preceded by a glyph: a corner for First, curve marks
            // for reflex and convex vertices flipped by orientation, and a straight line for
            // zero-turn vertices.
            if (Count == 0)
            {
                return "empty";
            }

            var sb = new StringBuilder();

            sb.Append(Count);
            var isCcw = IsCounterClockwise;
            var topLeft = isCcw ? '╰' : '╭';
            var topRight = isCcw ? '╯' : '╮';
            var concave = isCcw ? '‿' : '⁀';
            var convex = isCcw ? '⁀' : '‿';
            
            sb.Append(' ');

            foreach (var v in Nodes)
            {
                if (ReferenceEquals(v, First))
                {
                    sb.Append(topLeft);
                }
                else
                {
                    sb.Append(v.IsReflexVertex ? convex : v.Direction != 0 ? concave : '─');
                }

                sb.Append(v);
            }

            sb.Append(topRight);

            return sb.ToString();
        } 
    }
}
