using System.Threading;

namespace Common
{
    /// <summary>
    /// Numbers objects for traces: process wide, from 1 on, safe across threads.
    /// </summary>
    public static class ObjectNumberFactory
    {
        private static int _seed;

        public static int GetNextID() => Interlocked.Increment(ref _seed);

        /// <summary>
        /// The next number as a short tag text, in hex.
        /// </summary>
        public static string GetNextTag() => GetNextID().ToString("X");
    }
}
