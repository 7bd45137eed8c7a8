// Part of the stand-ins for XNA's GamerServices and Storage: the IAsyncResult that their
// Begin/End requests hand back.
using System;
using System.Threading;

namespace Microsoft.Xna.Framework
{
    internal class StandInResult : IAsyncResult
    {
        public StandInResult(object value, object state)
        {
            Value = value;
            AsyncState = state;
        }

        public void Complete()
        {
            IsCompleted = true;
            waitHandle.Set();
        }

        public readonly object Value;
        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return waitHandle; } }
        public bool CompletedSynchronously { get { return false; } }
        public bool IsCompleted { get; private set; }

        readonly ManualResetEvent waitHandle = new ManualResetEvent(false);
    }
}
