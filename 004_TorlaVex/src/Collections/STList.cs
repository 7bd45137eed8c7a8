using System;

namespace TorlaVex.Collections
{
    /// <summary>
    /// A growable list whose backing array is exposed as Data, so that the first Count items can
    /// be handed straight to a vertex buffer. Clear keeps the array.
    /// </summary>
    public class STList<T>
    {
        public STList(int capacity)
        {
            Data = new T[Math.Max(capacity, 1)];
        }

        public T[] Data { get; private set; }

        public int Count { get; private set; }

        public void Add(T item)
        {
            if (Count == Data.Length)
            {
                T[] data = Data;
                Array.Resize(ref data, Data.Length * 2);
                Data = data;
            }
            Data[Count++] = item;
        }

        public void Clear()
        {
            Count = 0;
        }
    }
}
