using System;
using System.Threading;

namespace Common
{
    /// <summary>
    /// Waitable event that stands for an asynchronous operation of the Begin/End pattern.
    /// </summary>
    public class WaitableEventAsyncResult : WaitableEvent, IAsyncResult
    {
        private ManualResetEvent _handle;

        public object AsyncState { get; set; }

        public bool CompletedSynchronously => false;

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                lock (this)
                {
                    if (_handle == null)
                    {
                        var handle = _handle = new ManualResetEvent(false);
                        OnComplete += (sender, args) => handle.Set();
                    }
                    return _handle;
                }
            }
        }
    }
}
