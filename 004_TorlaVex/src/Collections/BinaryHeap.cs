using System;
using System.Collections.Generic;

namespace TorlaVex.Collections
{
    /// <summary>
    /// A binary min-heap ordered by the given comparison, so [0] is always the best item. Each
    /// item's place is tracked, so Contains and Remove don't search, and EnsureItemPosition moves
    /// an item back into order after whatever the comparison reads of it has changed.
    /// </summary>
    public class BinaryHeap<T>
    {
        public BinaryHeap(Comparison<T> comparison)
        {
            this.comparison = comparison;
        }

        public int Count { get { return items.Count; } }

        public T this[int index] { get { return items[index]; } }

        /// <summary>
        /// Items must be distinct by the dictionary's equality; an equal second item overwrites the
        /// first one's recorded place.
        /// </summary>
        public void Add(T item)
        {
            items.Add(item);
            positions[item] = items.Count - 1;
            SiftUp(items.Count - 1);
        }

        public bool Contains(T item)
        {
            return positions.ContainsKey(item);
        }

        public void Remove(T item)
        {
            int index;
            if (!positions.TryGetValue(item, out index))
                return;
            int last = items.Count - 1;
            // The former last item lands at index and may belong above or below it there.
            Swap(index, last);
            items.RemoveAt(last);
            positions.Remove(item);
            // False only when the removed item was itself last, so nothing moved.
            if (index < items.Count)
                EnsurePosition(index);
        }

        /// <summary>
        /// Call after anything the comparison reads changes; what Equals and GetHashCode read must
        /// stay fixed, or positions loses the item.
        /// </summary>
        public void EnsureItemPosition(T item)
        {
            int index;
            if (positions.TryGetValue(item, out index))
                EnsurePosition(index);
        }

        public void Clear()
        {
            items.Clear();
            positions.Clear();
        }

        void EnsurePosition(int index)
        {
            SiftDown(SiftUp(index));
        }

        int SiftUp(int index)
        {
            while (index > 0)
            {
                // Children of i sit at 2i+1 and 2i+2, so 5 and 6 both give parent 2.
                int parent = (index - 1) / 2;
                if (comparison(items[index], items[parent]) >= 0)
                    break;
                Swap(index, parent);
                index = parent;
            }
            return index;
        }

        void SiftDown(int index)
        {
            while (true)
            {
                int best = index;
                int left = index * 2 + 1;
                int right = left + 1;
                if (left < items.Count && comparison(items[left], items[best]) < 0)
                    best = left;
                if (right < items.Count && comparison(items[right], items[best]) < 0)
                    best = right;
                if (best == index)
                    return;
                Swap(index, best);
                index = best;
            }
        }

        void Swap(int a, int b)
        {
            T item = items[a];
            items[a] = items[b];
            items[b] = item;
            positions[items[a]] = a;
            positions[items[b]] = b;
        }

        readonly Comparison<T> comparison;
        readonly List<T> items = new List<T>();
        readonly Dictionary<T, int> positions = new Dictionary<T, int>();
    }
}
