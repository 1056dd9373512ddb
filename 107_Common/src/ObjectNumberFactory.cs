using System.Threading;

namespace Common
{
    /// <summary>
    /// Hands out numbers that tell objects apart in traces: unique in the process until the counter
    /// wraps, starting at 1.
    /// </summary>
    public static class ObjectNumberFactory
    {
        private static int _last;

        public static int GetNextID() => Interlocked.Increment(ref _last);
    }
}
