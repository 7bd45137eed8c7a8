using System.Collections.Generic;
using System;

namespace TorlaVex.Collections
{
    /// <summary>
    /// This is a circular buffer. Elements run from queueFront to queueBack and wrap around. One
    /// slot is always kept free, so a full buffer can be told apart from an empty one.
    /// </summary>
    public class STQueue<T>
    {
        private List<T> elements;

        private int elementCount;

        private int queueFront;
        private int queueBack;

        public STQueue(int capacity)
        {
            elements = new List<T>(capacity);

            queueFront = 0;
            queueBack = 0;
            elementCount = 0;

            // Add empty elements, forming "capacity" number of elements. This allows for future modifications to elements and prevents multiple list insert statements which are inefficient.
            for (int i = 0; i < capacity; i++)
            {
                // The slots are filled now so that index assignment works, because List indexing
                // only reaches existing items.
                elements.Add(default(T));
            }
        }

        public void Enqueue(T item)
        {
            // If there are no more empty elements, insert 10 more. (O(n))
            if (elementCount == elements.Count - 1)
            {
                if (queueFront > queueBack)
                {
                    // When the front sits after the back, the inserted slots move it. For example,
                    // front 7 and back 3 with 10 slots gives front 17 in 20 slots.
                    queueFront += 10;
                }

                for (int i = 0; i < 10; i++)
                {
                    elements.Insert(queueBack + i, default(T));
                }
            }

            // Set element in back of queue to item.
            elements[queueBack] = item;

            // Increment the index one space (looping round if at end of element count).
            queueBack = (queueBack + 1) % elements.Count;

            // One more element in queue.
            elementCount++;
        }
        
        /// <summary>
        /// There is no check for an empty queue. Dequeuing when empty hands back a default value
        /// and makes the count negative.
        /// </summary>
        public T Dequeue()
        {
            // Get front of queue element.
            T temp = elements[queueFront];

            // Delete front of queue element.
            elements[queueFront] = default(T);
            
            // Increment the front of queue index one space (looping round if at end of element count).
            queueFront = (queueFront + 1) % elements.Count;

            // One less element in queue.
            elementCount--;

            return temp;
        }
        
        public void Remove(T item)
        {
            // Get index of item among the queued elements; an item not in the queue is left alone.
            int itemIndex = -1;
            for (int i = 0; i < elementCount && itemIndex < 0; i++)
            {
                if (EqualityComparer<T>.Default.Equals(this[i], item))
                    itemIndex = (queueFront + i) % elements.Count;
            }
            if (itemIndex < 0)
                return;

            // Remove item.
            elements[itemIndex] = default(T);

            // Move back of queue and items after back of queue... 9 9 9 8 7 ... 6 9 9 9 9 - Remove 6...
            int currentDrawIndex = itemIndex;

            // The empty slot is bubbled forward to queueBack so the items stay contiguous, and
            // then the back pulls in by one.
            while (currentDrawIndex != queueBack)
            {
                // The index of the item directly after the current element.
                int currentNextIndex = (currentDrawIndex + 1) % elements.Count;

                // At draw index.
                // 9 9 9 8 7 9 9 9 9
                // At next index. - Swap!.

                T temp = elements[currentDrawIndex];
                elements[currentDrawIndex] = elements[currentNextIndex];
                elements[currentNextIndex] = temp;
                // 9 9 9 8 9 7 9 9 9

                // Increment the draw index.
                currentDrawIndex = (currentDrawIndex + 1) % elements.Count;
            }

            // Decrement back of queue (One less available space in elements list.
            queueBack = (queueBack - 1 + elements.Count) % elements.Count;

            // One less element in queue.
            elementCount--;
        }

        public void Clear()
        {
            // Clear all elements.
            for (int i = 0; i < elements.Count; i++)
            {
                elements[i] = default(T);
            }

            // Reset front of queue.
            queueFront = 0;

            // Reset back of queue.
            queueBack = 0;

            // Reset element count.
            elementCount = 0;
        }

        public bool Contains(T item)
        {
            // This also checks empty slots, so it can return true for default(T).
            return elements.Contains(item);
        }

        public bool Contains(T item, IEqualityComparer<T> compare)
        {
            for (int i = 0; i < elements.Count; i++)
            {
                if (compare.Equals(elements[i], item))
                    return true;
            }
            return false;
        }

        public int Count
        {
            get { return elementCount; }
        }

        public T Back()
        {
            // Index elementCount - 1 counts from the front, which gives the item that was added
            // last.
            if (elementCount > 0)
                return this[elementCount - 1];
            throw new IndexOutOfRangeException();
        }

        public T this[int index]
        {
            get
            {
                // Determine actual index in elements List.
                int actualIndex = (queueFront + index) % elements.Count;

                // Return desired element.
                return elements[actualIndex];
            }
        }
    }
}
