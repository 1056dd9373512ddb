using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using BRIVOTEC.Components;
using Common;
using BRIVOTEC.Consensus.Client;
using BRIVOTEC.Contingent;
using BRIVOTEC.Exceptions;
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
    /// A contingent node's session and retention hosts as the client meets them: it publishes the
    /// contingent, answers a session relay's STATUS request and lists an inquiry's affected keys.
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

            if (message is RelayMessage retain && retain.IsRequest && retain.Type.Kind == MessageKind.Retention)
            {
                var inquiry = CUBE4450Serializer.Instance.DeserializeFromStream<RetentionRequest>(retain.Body);
                var response = RelayMessage.CreateResponse(retain);
                response.Type = retain.Type;
                response.Timestamp = UniqueTimeSource.GetUniqueTime();
                CUBE4450Serializer.Instance.SerializeToStream(response.Body, new RetentionResponse
                {
                    Policies = new List<RetentionPolicyStatus> { new RetentionPolicyStatus { PolicyOwner = inquiry.Action.ToString() } },
                    Results = inquiry.Affected.StreamKeys.Select(k => new RetentionResult { ItemKey = k }).ToList()
                });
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

    [Fact]
    public void ARetentionInquiryIsAnsweredWithThePoliciesAndTheKeysResults()
    {
        using var adapter = new LocalNetworkAdapter();
        using var client = Connect(adapter, new SessionHost(adapter));

        var retain = Task.Run(() => client.Retain(new RetentionRequest { Action = RetentionAction.Inquiry }.WithAffected(new byte[] { 4, 2 })));

        Assert.True(retain.Wait(20000));
        Assert.Equal("Inquiry", Assert.Single(retain.Result.Policies).PolicyOwner);
        Assert.Equal(new byte[] { 4, 2 }, Assert.Single(retain.Result.Results).ItemKey);
    }

    [Fact]
    public async Task AManifestLookupAfterAFailedOneTriesAgain()
    {
        var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        ContingentManifestCache.Instance.SearchPath.Add(dir);

        await Assert.ThrowsAsync<ManifestNotFoundException>(() => ContingentManifestCache.Instance.LookupContingent("retried.contingent.example"));
        File.WriteAllText(Path.Combine(dir, "retried.contingent.example.xml"), "<Contingent/>");

        Assert.NotNull(await ContingentManifestCache.Instance.LookupContingent("retried.contingent.example"));
    }
}
