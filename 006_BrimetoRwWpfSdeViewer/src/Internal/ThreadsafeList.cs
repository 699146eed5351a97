/*
 * Wraps a List<T> so that every change and every snapshot runs under one private lock; callers
 * never get the live list.
 */
using System.Collections.Generic;

namespace Brimeto.Rw.Wpf.SdeViewer.Internal;

public class ThreadsafeList<T>
{
    private readonly List<T> _items;

    private readonly object _lock = new();

    public ThreadsafeList()
    {
        _items = new List<T>();
    }

    public void Add(T item)
    {
        lock (_lock)
        {
            _items.Add(item);
        }
    }

    public void AddRange(IEnumerable<T> items)
    {
        lock (_lock)
        {
            // The argument is enumerated while the lock is held, so a lazy sequence's code runs
            // under the lock.
            _items.AddRange(items);
        }
    }

    public void Remove(T item)
    {
        lock (_lock)
        {
            _items.Remove(item);
        }
    }

    /// <summary>
    /// The lock covers the whole loop, so other threads never see a partial removal; each item
    /// removes only its first equal occurrence.
    /// </summary>
    public void RemoveRange(IEnumerable<T> items)
    {
        lock (_lock)
        {
            foreach (var item in items)
            {
                _items.Remove(item);
            }
        }
    }

    public void Clear()
    {
        lock (_lock)
        {
            _items.Clear();
        }
    }

    /// <summary>
    /// Returns a new array, unaffected by later changes to the list.
    /// </summary>
    public T[] GetArrayCopy()
    {
        lock (_lock)
        {
            return _items.ToArray();
        }
    }
}
