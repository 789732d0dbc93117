// Replacement of MonoGame.Extended written for this project: a growable array whose slots are
// addressed by index, as entity ids address components.
using System;
using System.Collections;
using System.Collections.Generic;

namespace MonoGame.Extended.Collections
{
    public class Bag<T> : IEnumerable<T>
    {
        private T[] _items;

        public Bag(int capacity = 16)
        {
            _items = new T[capacity];
        }

        /// <summary>One past the highest slot in use.</summary>
        public int Count { get; private set; }

        /// <summary>Reading past the end gives default; writing there grows the bag.</summary>
        public T this[int index]
        {
            get => index >= 0 && index < Count ? _items[index] : default;
            set
            {
                if (index >= _items.Length)
                    Array.Resize(ref _items, Math.Max(_items.Length * 2, index + 1));
                _items[index] = value;
                if (index >= Count)
                    Count = index + 1;
            }
        }

        public void Add(T item)
        {
            this[Count] = item;
        }

        public void Clear()
        {
            Array.Clear(_items, 0, Count);
            Count = 0;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (var i = 0; i < Count; i++)
                yield return _items[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
