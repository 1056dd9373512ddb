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

        public string Error { get; set; }

        protected override IEnumerable<Message> OnTransact(Message message)
        {
            if (message is RelayMessage request && request.IsRequest && request.Type.Kind == MessageKind.Session)
            {
                var status = CUBE4450Serializer.Instance.DeserializeFromStream<object>(request.Body);
                var response = RelayMessage.CreateResponse(request);
                response.Type = request.Type;
                response.Timestamp = UniqueTimeSource.GetUniqueTime();
                CUBE4450Serializer.Instance.SerializeToStream(response.Body, Error == null
                    ? new StatusResponse { UPN = status.GetType().Name + "@" + Address.ToPrintableString() }
                    : new ErrorIndication { ErrorMessage = Error });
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

    private static CubeContingentClient Connect(LocalNetworkAdapter adapter, SessionHost host)
    {
        new ServiceResolver(adapter).Start();
        host.ServicePublish("contingent-1");
        return new CubeContingentClient(new ContingentClientNode(adapter, "contingent-1"), null);
    }

    [Fact]
    public void StatusIsAnsweredByTheContingentNodeFoundByLookup()
    {
        using var adapter = new LocalNetworkAdapter();
        var host = new SessionHost(adapter);
        using var client = Connect(adapter, host);

        var status = Task.Run(() => client.Status());

        Assert.True(status.Wait(20000));
        Assert.Equal("StatusRequest@" + host.Address.ToPrintableString(), status.Result.UPN);
    }

    [Fact]
    public void AnErrorIndicationFailsTheStatusWithTheNodesMessage()
    {
        using var adapter = new LocalNetworkAdapter();
        var host = new SessionHost(adapter) { Error = "E-1: repository closed." };
        using var client = Connect(adapter, host);

        var status = Task.Run(() => client.Status());

        var error = Assert.Throws<System.AggregateException>(() => status.Wait(20000));
        Assert.Equal("E-1: repository closed.", error.InnerException.Message);
    }
}
