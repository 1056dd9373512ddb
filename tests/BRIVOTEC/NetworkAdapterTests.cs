using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Exceptions;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Logical.Messages;
using BRIVOTEC.Network.Sockets;
using Xunit;

namespace DRATAVELHostProgram.Tests.BRIVOTEC;

public class NetworkAdapterTests
{
    private class Node : INetworkNode
    {
        public NetworkAddress Address { get; } = NetworkAddressManager.AllocateAddress("B");

        public IEnumerable<Message> Transact(Message message)
        {
            yield break;
        }
    }

    private class FailingNode : INetworkNode
    {
        public NetworkAddress Address { get; } = NetworkAddressManager.AllocateAddress("F");

        public IEnumerable<Message> Transact(Message message) => throw new InvalidOperationException("T-1");
    }

    static NetworkAdapterTests()
    {
        // The automatic default key needs CertificateRequest, which Mono lacks; the host sets its
        // key from its own credential the same way.
        NetworkAddressManager.Security.SetDefaultKey(System.Security.Cryptography.RSA.Create(2048));
    }

    [Fact]
    public void BindingANodeMakesItsAddressLocalUntilUnbound()
    {
        using var adapter = new LocalNetworkAdapter();
        var node = new Node();

        adapter.Bind(node, BindAction.Bind);
        Assert.True(adapter.IsLocalAddress(node.Address));
        Assert.Throws<BindingExistsException>(() => adapter.Bind(node, BindAction.Bind));

        adapter.Bind(node, BindAction.Unbind);
        Assert.False(adapter.IsLocalAddress(node.Address));
    }

    [Fact]
    public void AContextThatFailsAtItsNodeLeavesTheActiveContextsOnceDiscarded()
    {
        using var adapter = new LocalNetworkAdapter();
        var sender = new Node();
        var failing = new FailingNode();
        adapter.Bind(sender, BindAction.Bind);
        adapter.Bind(failing, BindAction.Bind);

        adapter.Dispatch(new NetworkStatusMessage { Sender = sender.Address, Recipient = failing.Address });

        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (adapter.ActiveContexts.Any() && DateTime.UtcNow < deadline)
            Thread.Sleep(50);
        Assert.Empty(adapter.ActiveContexts);
    }

    [Fact]
    public void AnOutgoingConnectionDroppedMidFrameAuthenticatesWhenItReconnects()
    {
        using var server = new InternetNetworkAdapter();
        using var client = new InternetNetworkAdapter();
        var listen = new TcpListener(IPAddress.Loopback, 0);
        listen.Start();
        var port = ((IPEndPoint)listen.LocalEndpoint).Port;
        listen.Stop();
        server.Bind(new IPEndPoint(IPAddress.Loopback, port), BindAction.Bind);

        // The first connection gets half a frame header and is closed; the reconnect is passed on
        // to the server.
        var front = new TcpListener(IPAddress.Loopback, 0);
        front.Start();
        Task.Run(() =>
        {
            using (var first = front.AcceptTcpClient())
            {
                first.GetStream().Read(new byte[4096], 0, 4096);
                first.GetStream().Write(new byte[] { 0x10, 0x00 }, 0, 2);
            }
            var second = front.AcceptTcpClient();
            var back = new TcpClient();
            back.Connect(IPAddress.Loopback, port);
            second.GetStream().CopyToAsync(back.GetStream());
            back.GetStream().CopyToAsync(second.GetStream());
        });
        client.Bind(new IPEndPoint(IPAddress.Loopback, ((IPEndPoint)front.LocalEndpoint).Port), BindAction.Connect);

        var deadline = DateTime.UtcNow.AddSeconds(30);
        while (!client.Connections.Any(c => c.IsConnected) && DateTime.UtcNow < deadline)
            Thread.Sleep(100);
        front.Stop();
        Assert.Contains(client.Connections, c => c.IsConnected);
    }
}
