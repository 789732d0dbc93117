using System;

namespace Fenmevan.Utils
{
    /// <summary>
    /// A ring of fixed capacity: once full, each Push overwrites the oldest entry. The indexer
    /// reads slots in storage order, so the newest entry may sit in the middle.
    /// </summary>
    public class CircularList<T>
    {
        T[] _items;
        int _next;

        public int Count { get; private set; }

        public T this[int index] { get { return _items[index]; } }

        public CircularList(int capacity)
        {
            _items = new T[capacity];
        }

        public void Push(T item)
        {
            _items[_next] = item;
            _next = (_next + 1) % _items.Length;
            if (Count < _items.Length)
                Count++;
        }

        public void Clear()
        {
            Array.Clear(_items, 0, _items.Length);
            _next = 0;
            Count = 0;
        }
    }
}
