using System;
using System.Threading.Tasks;

namespace Common
{
    /// <summary>
    /// Waitable event with a result; Task completes with Result, or faults with the error.
    /// </summary>
    public class WaitableEventTask<T> : WaitableEvent
    {
        private readonly TaskCompletionSource<T> _completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

        public T Result { get; set; }

        public Task<T> Task => _completion.Task;

        public override void Complete(Exception error = null)
        {
            base.Complete(error);
            if (Error == null)
                _completion.TrySetResult(Result);
            else
                _completion.TrySetException(Error);
        }
    }
}
