/*
 * Holds no items: Add, Remove and Clear do nothing, Contains always returns false, Count is always
 * zero and the indexer returns default(T).
 */
namespace TorlaVex.Collections
{
	public class STGraph<T>
	{
		public STGraph(int capacity)
		{
		}

		public void Add(T item)
		{
		}

		public void Remove(T item)
		{
		}

		public void Clear()
		{
		}
		
		public bool Contains(T item)
		{
			return false;
		}

		public int Count
		{
			get
			{
				return 0;
			}
		}

		public T this[int index]
		{
			get
			{
				return default(T);
			}
		}
	}
}
