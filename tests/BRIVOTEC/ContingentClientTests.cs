using System.Collections.Generic;
using System.Threading.Tasks;
using BRIVOTEC.Components;
using Common;
using BRIVOTEC.Consensus.Client;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Network.Services;
using BRIVOTEC.Network.Sockets;
using DRATAVEL.Data;
using DRATAVEL.Serialization;
using Serialization.S4450;
using Xunit;

namespace DRATAVELHostProgram.Tests.BRIVOTEC;

public class ContingentClientTests
{
    /// <summary>
    /// A contingent node's session host as the client meets it: it publishes the contingent and
    /// answers a session relay's STATUS request.
    /// </summary>
    private class SessionHost : UserNetworkNode
    {
        public SessionHost(INetworkAdapter adapter) : base(adapter) { }

        protected override IEnumerable<Message> OnTransact(Message message)
        {
            if (message is RelayMessage request && request.IsRequest && request.Type.Kind == MessageKind.Session)
            {
                var status = CUBE4450Serializer.Instance.DeserializeFromStream<object>(request.Body);
                var response = RelayMessage.CreateResponse(request);
                response.Type = request.Type;
                response.Timestamp = UniqueTimeSource.GetUniqueTime();
                CUBE4450Serializer.Instance.SerializeToStream(response.Body, new StatusResponse { UPN = status.GetType().Name + "@" + Address.ToPrintableString() });
                response.Body.Flush();
                return new[] { response };
            }

            return base.OnTransact(message);
        }
    }

    static ContingentClientTests()
    {
        NetworkAddressManager.Security.SetDefaultKey(System.Security.Cryptography.RSA.Create(2048));
    }

    [Fact]
    public void StatusIsAnsweredByTheContingentNodeFoundByLookup()
    {
        using var adapter = new LocalNetworkAdapter();
        new ServiceResolver(adapter).Start();
        var host = new SessionHost(adapter);
        host.ServicePublish("contingent-1");
        using var client = new CubeContingentClient(new ContingentClientNode(adapter, "contingent-1"), null);

        var status = Task.Run(() => client.Status());

        Assert.True(status.Wait(20000));
        Assert.Equal("StatusRequest@" + host.Address.ToPrintableString(), status.Result.UPN);
    }
}
