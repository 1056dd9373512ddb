/*
 * Asks the context to write the first Count bytes of Buffer to its socket stream; the buffer comes
 * from the pool, and the handler returns it to the pool once the write ends or fails.
 */
namespace BRIVOTEC.Components.SocketProxy.Events
{
    #region using

    using BRIVOTEC.Components.SocketProxy.Abstract;
    using System;
    using Common.Buffering;
    using Abstract;

    #endregion

    internal class SocketWriteStartEvent:
        SocketProxyContextEvent
    {
        // ==================================================

        public readonly byte[] Buffer;
        public readonly int Count;

        // ==================================================

        public SocketWriteStartEvent(SocketProxyContext rc, byte[] buffer, int count)
            : base(rc)
        {
            Buffer = buffer;
            Count = count;
        }
    }
}
