using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BRIVOTEC.Components;
using BRIVOTEC.Consensus.Client;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Factory;
using BRIVOTEC.Consensus.Messages;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Services;
using BRIVOTEC.Network.Sockets;
using BRIVOTEC.Storage.Data;
using BRIVOTEC.Storage.Serialization;
using DRATAVEL.Data;
using Xunit;

namespace DRATAVELHostProgram.Tests.BRIVOTEC;

public class ContingentHeadTests
{
    /// <summary>
    /// A consensus node as the client meets it: an INSERT is answered with the key's master list
    /// (this node alone), a QUERY for locators with a locator to this node for the keys it holds.
    /// </summary>
    private class KeyHost : UserNetworkNode
    {
        public KeyHost(INetworkAdapter adapter) : base(adapter) { }

        public HashSet<string> Held { get; } = new HashSet<string>();

        protected override IEnumerable<Message> OnTransact(Message message)
        {
            switch (message)
            {
                case InsertRequest insert:
                    return new[] { new MasterMessage
                    {
                        Key = insert.Key, Sender = Address, Recipient = insert.Sender, Timestamp = DateTime.UtcNow,
                        List = new MasterList(insert.Key, new[] { Address }, 1, DateTime.UtcNow, null)
                    } };
                case QueryMessage query:
                    var locator = new AttachResult
                    {
                        ContentType = "locator-4077",
                        Content = new ContentLocatorSerializer().Serialize(new StorageContentLocator { Location = Address })
                    };
                    return new[] { MessageFactory.CreateQueryResponse(query, Held.Contains(Convert.ToBase64String(query.Key.Bytes)) ? new[] { locator } : null) };
                default:
                    return base.OnTransact(message);
            }
        }
    }

    static ContingentHeadTests()
    {
        NetworkAddressManager.Security.SetDefaultKey(System.Security.Cryptography.RSA.Create(2048));
    }

    private static byte[] Key(byte b) => Enumerable.Repeat(b, 32).ToArray();

    [Fact]
    public void HeadReportsTheKeysTheContingentDoesNotHold()
    {
        using var adapter = new LocalNetworkAdapter();
        new ServiceResolver(adapter).Start();
        var host = new KeyHost(adapter);
        host.Held.Add(Convert.ToBase64String(Key(1)));
        host.ServicePublish("contingent-2");
        using var client = new CubeContingentClient(new ContingentClientNode(adapter, "contingent-2"), null);

        var missing = Task.Run(() => client.Head(new[] { Key(1), Key(2) }));
        var held = Task.Run(() => client.Head(Key(1)));

        Assert.True(missing.Wait(20000) && held.Wait(20000));
        Assert.Equal(new[] { Key(2) }, missing.Result);
        Assert.True(held.Result);
    }
}
