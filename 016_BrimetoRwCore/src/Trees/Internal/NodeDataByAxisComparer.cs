/*
 * Orders NodeData items by the value their Point holds at one axis index, fixed at construction,
 * using that value's CompareTo.
 */
using System.Collections.Generic;

namespace Brimeto.Rw.Core.Trees.Internal
{
    internal class NodeDataByAxisComparer<T> : IComparer<NodeData<T>>
    {
        private readonly int _axis;

        internal NodeDataByAxisComparer(int axis) { _axis = axis; }

        public int Compare(NodeData<T> x, NodeData<T> y) { return x.Point[_axis].CompareTo(y.Point[_axis]); }
    }
}
