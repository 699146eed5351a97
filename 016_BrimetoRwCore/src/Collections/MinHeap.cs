/*
 * Priority queue of values keyed by a double: RemoveMin returns the value with the smallest key.
 * Binary heap stored in a list.
 */
using System;
using System.Collections.Generic;

namespace Brimeto.Rw.Core.Collections
{
    public class MinHeap<T>
    {
        private readonly List<KeyValuePair<double, T>> _heap = new List<KeyValuePair<double, T>>();

        public int Count => _heap.Count;

        /// <summary>
        /// The smallest key; throws if the heap is empty.
        /// </summary>
        public double MinKey
        {
            get
            {
                if (_heap.Count == 0) throw new InvalidOperationException("heap is empty");
                return _heap[0].Key;
            }
        }

        public void Add(double key, T value)
        {
            _heap.Add(new KeyValuePair<double, T>(key, value));
            int i = _heap.Count - 1;
            while (i > 0)
            {
                int parent = (i - 1) / 2;
                if (_heap[parent].Key <= _heap[i].Key) break;
                Swap(i, parent);
                i = parent;
            }
        }

        public T RemoveMin()
        {
            if (_heap.Count == 0) throw new InvalidOperationException("heap is empty");
            var min = _heap[0].Value;
            int last = _heap.Count - 1;
            _heap[0] = _heap[last];
            _heap.RemoveAt(last);
            int i = 0;
            while (true)
            {
                int left = 2 * i + 1, right = left + 1, smallest = i;
                if (left < _heap.Count && _heap[left].Key < _heap[smallest].Key) smallest = left;
                if (right < _heap.Count && _heap[right].Key < _heap[smallest].Key) smallest = right;
                if (smallest == i) break;
                Swap(i, smallest);
                i = smallest;
            }
            return min;
        }

        private void Swap(int a, int b)
        {
            var tmp = _heap[a];
            _heap[a] = _heap[b];
            _heap[b] = tmp;
        }
    }
}
