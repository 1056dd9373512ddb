/*
 * Read-only view of one server session: identifier, client endpoint, state, and byte counters.
 */
namespace Communication.Interfaces
{
    using System;
    using System.Net;

    public interface IServerSessionObject
    {
        string ID { get; }

        EndPoint ClientEndPoint { get; }

        Object State { get; }

        long InputBytes { get; }

        long OutputBytes { get; }
    }
}
