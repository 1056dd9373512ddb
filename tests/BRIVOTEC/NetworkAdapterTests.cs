using System.Collections.Generic;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Exceptions;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Logical.Data;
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
}
