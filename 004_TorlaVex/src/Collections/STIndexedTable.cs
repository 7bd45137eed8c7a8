/*
 * Stores values of T in a fixed XCount by YCount grid created at construction, with default(T)
 * marking an empty cell. Every method reaches the array through the indexer, so out-of-range
 * coordinates throw from the array.
 */
namespace TorlaVex.Collections
{
    /// <summary>
    /// Basic indexed table class
    /// </summary>
    public class STIndexedTable<T>
    {
        private T[,] data;

        public STIndexedTable(int xCount, int yCount)
        {
            XCount = xCount;
            YCount = yCount;

            data = new T[XCount, YCount];
        }

        public void Add(int x, int y, T item)
        {
            this[x, y] = item;
        }

        public void Remove(int x, int y)
        {
            this[x, y] = default(T);
        }

        public void Clear()
        {
            for (int i = 0; i < XCount; i++)
            {
                for (int j = 0; j < YCount; j++)
                {
                    this[i, j] = default(T);
                }
            }
        }

        public bool HasEntry(int x, int y)
        {
            T item = this[x, y];
            // A stored default(T) (null, 0 or false) cannot be told apart from an empty cell.
            return !Equals(item, default(T));
        }
        
        public bool Contains(int x, int y, T item)
        {
            return Equals(this[x, y], item);
        }

        public int Count
        {
            get
            {
                // This is the total cell count, XCount * YCount, not the number of filled cells; a
                // 3 by 4 table reports 12 even when empty.
                return data.Length;
            }
        }

        public int XCount
        {
            get;
            private set;
        }

        public int YCount
        {
            get;
            private set;
        }

        public T this[int x, int y]
        {
            get
            {
                return data[x, y];
            }

            set
            {
                data[x, y] = value;
            }
        }
    }
}
