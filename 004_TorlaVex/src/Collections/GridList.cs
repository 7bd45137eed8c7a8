/*
 * Stores values in a fixed width-by-height array addressed as [x, y]; Add writes a cell through
 * Set and raises a counter that no other member changes.
 */
namespace TorlaVex.Collections
{
	public class GridList<T>
	{
		public GridList( int width, int height )
		{
			this.width = width;
			this.height = height;
			data = new T[ width, height ];
		}

		#region " Fields "

		private T[,] data;
		private int width;
		private int height;

		/// <summary>
		/// Goes up by one on each Add, even when that cell already held a value; Set, the indexer,
		/// Clear and SetGrid leave it as it is.
		/// </summary>
		private int count;

		#endregion

		public void Add( T value, int x, int y )
		{
			Set( value, x, y );


			count++;
		}

		public void Set( T value, int x, int y )
		{
			data[ x, y ] = value;
		}

		public void Clear()
		{
			SetAllGridToValue( default( T ) );
		}

		public void SetAllGridToValue( T value )
		{
			for( int x = 0; x < Width; x++ )
			{
				for( int y = 0; y < Height; y++ )
				{
					data[ x, y ] = value;
				}
			}
		}

		/// <summary>
		/// Reads the other grid over this grid's own Width and Height, so a source smaller in
		/// either dimension throws IndexOutOfRangeException.
		/// </summary>
		public void SetGrid( GridList<T> grid )
		{
			for( int x = 0; x < Width; x++ )
			{
				for( int y = 0; y < Height; y++ )
				{
					data[ x, y ] = grid[ x, y ];
				}
			}
		}

		#region " Properties "

		public int Width
		{
			get { return width; }
		}

		public int Height
		{
			get { return height; }
		}

		public int Count
		{
			get { return count; }
		}

		public T this[ int x, int y ]
		{
			get { return data[ x, y ]; }
			set { data[ x, y ] = value; }
		}

		#endregion
	}
}
