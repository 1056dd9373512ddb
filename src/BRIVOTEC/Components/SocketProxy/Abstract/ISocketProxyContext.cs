/*
 * Two contracts link proxy contexts to their owning service: a context is disposable and can list
 * relay streams, and the service exposes its adapter, address, buffer size, sending and event
 * queuing.
 */
using System;
using System.Collections.Generic;
using BRIVOTEC.Network;

namespace BRIVOTEC.Components.SocketProxy.Abstract;

public interface ISocketProxyContext : IDisposable
{
    IEnumerable<object> GetRelayStreams();
}

interface ISocketProxyService
{
    INetworkAdapter Adapter { get; }
    NetworkAddress Address { get; }
    int BufferSize { get; }
    bool IsProcessing { get; }

    void Send(Message message);
    E QueueEvent<E>(E e);
}
