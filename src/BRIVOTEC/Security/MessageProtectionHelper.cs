/*
 * Hands out outgoing sequence numbers starting at 1 and accepts incoming ones only when they are
 * strictly greater than the last one accepted, with both counters under one lock.
 */
using Common;

using BRIVOTEC.Network.Abstract;

namespace BRIVOTEC.Security
{
    internal class MessageProtectionHelper : IMessageProtection
    {
        public long GenerateSequenceNumber()
        {
            lock (SyncRoot)
                return ++_lastsnsent;
        }

        /// <summary>
        /// Gaps are allowed: after 5, 7 is accepted, then 6 is rejected and the last value stays at
        /// 7.
        /// </summary>
        public bool VerifySequenceNumber(long argument)
        {
            var res = true;

            lock (SyncRoot)
                if (argument <= _lastsnreceived)
                {
                    Log.Warning($"W5200-30: sequence mismatch ({argument}, {_lastsnreceived}).");
                    res = false;
                }
                else
                    _lastsnreceived = argument;

            return res;
        }

        private object SyncRoot { get; } = new object();
        private long _lastsnsent;
        private long _lastsnreceived;
    }
}
