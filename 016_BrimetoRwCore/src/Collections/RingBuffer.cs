/*
 * Fixed-capacity buffer that keeps the most recent values: once full, each Add overwrites the
 * oldest value. Enumeration runs from the oldest to the newest value.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Brimeto.Rw.Core.Collections
{
    public class RingBuffer<T> : IEnumerable<T>
    {
        private readonly T[] _items;
        private int _start;

        public RingBuffer(int capacity)
        {
            if (capacity < 1) throw new ArgumentOutOfRangeException(nameof(capacity), capacity, "capacity must be at least 1");
            _items = new T[capacity];
        }

        public int Capacity => _items.Length;

        public int Count { get; private set; }

        public void Add(T item)
        {
            if (Count < _items.Length)
            {
                _items[(_start + Count) % _items.Length] = item;
                Count++;
            }
            else
            {
                _items[_start] = item;
                _start = (_start + 1) % _items.Length;
            }
        }

        public void Clear()
        {
            Array.Clear(_items, 0, _items.Length);
            _start = 0;
            Count = 0;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return _items[(_start + i) % _items.Length];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
