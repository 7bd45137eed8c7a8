using System.Threading;

namespace TorlaVex.Misc
{
	/// <summary>
	/// A helper class that wraps the Monitor code.
	/// Could be replaced by a mutex.
	/// </summary>
	public class ThreadLock
	{
		private bool locked;
		private Thread holdingthread;

		public ThreadLock()
		{

		}

		public void Lock()
		{
			Monitor.Enter( this );
			holdingthread = Thread.CurrentThread;
		}

		public bool TryLock()
		{
			if( Monitor.TryEnter( this ) )
			{
				holdingthread = Thread.CurrentThread;
				return true;
			}
			return false;
		}

		public void Unlock()
		{
			if( holdingthread == Thread.CurrentThread )
			{
				Monitor.Exit( this );
			}
		}

	}
}
