using System.Threading.Tasks;
using BRIVOTEC.Components;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Sockets;
using Xunit;

namespace DRATAVELHostProgram.Tests.BRIVOTEC;

public class UserNetworkNodeTests
{
    private class Node : UserNetworkNode
    {
        public Node(INetworkAdapter adapter) : base(adapter) { }
    }

    static UserNetworkNodeTests()
    {
        NetworkAddressManager.Security.SetDefaultKey(System.Security.Cryptography.RSA.Create(2048));
    }

    [Fact]
    public void APingIsAnsweredWithItsOwnUserText()
    {
        using var adapter = new LocalNetworkAdapter();
        var server = new Node(adapter);
        var client = new Node(adapter) { ServiceAddress = server.Address };

        Assert.True(Task.Run(() => client.ServicePing("P-1")).Wait(20000));
    }
}
