using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BRIVOTEC.Components;
using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Consensus.Client;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Database.Abstract;
using BRIVOTEC.Consensus.Factory;
using BRIVOTEC.Consensus.Messages;
using BRIVOTEC.Consensus.Replication;
using BRIVOTEC.Consensus.Serialization;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Network.Physical.Serialization;
using BRIVOTEC.Network.Services;
using BRIVOTEC.Network.Sockets;
using BRIVOTEC.Storage;
using BRIVOTEC.Storage.Data;
using BRIVOTEC.Storage.Serialization;
using DORLERIA.Streams.Abstract;
using DORLERIA.Streams.Caching;
using DRATAVEL.Data;
using DRATAVEL.Network;
using DRATAVEL.Network.Abstract;
using DRATAVEL.Security;
using Xunit;

namespace DRATAVELHostProgram.Tests.BRIVOTEC;

public class ContingentKeyOperationTests
{
    /// <summary>
    /// A consensus node as the client meets it: an INSERT is answered with the key's master list
    /// (this node alone), a QUERY for locators with a locator to this node for the keys it holds,
    /// a SUBSCRIBE with its confirmation and, at once, a notification of the key.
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
                case SubscribeMessage subscribe:
                    return new Message[]
                    {
                        new SubscribeMessage { Key = subscribe.Key, Sender = Address, Recipient = subscribe.Sender, Timestamp = DateTime.UtcNow, RequestTimestamp = subscribe.Timestamp },
                        new NotificationMessage { Key = subscribe.Key, Sender = Address, Recipient = subscribe.Sender, Timestamp = DateTime.UtcNow.AddTicks(1) }
                    };
                default:
                    return base.OnTransact(message);
            }
        }
    }

    private class PullObserver : PullReplicationObserver
    {
        public PullObserver(IReplicationContext context = null) : base(context) { }

        protected override NetworkAddress Destination => null;

        protected override string KindName => "TestPull";

        public void Receive(RelayMessage response) => OnReceiveResponse(response);
    }

    private class PullContext : IReplicationContext
    {
        public IBRIVOTECDA Database => null;
        public DateTime LMA => default;
        public DateTime LMM => default;
        public NetworkAddress LocalAddress => null;
        public MasterList MasterList { get; } = new MasterList(ConsensusKeyFactory.CreateRandom(), new NetworkAddress[0], 1, DateTime.UtcNow, null);
        public IReplicationService Replication => null;
        public void Send(Message message) { }
    }

    private class CallContext : IFunctionCallContext
    {
        public ILocalStreamRepository LSR { get; set; }
        public IDRATAVELDA DA => null;
        public IAuthorizationTicket Ticket => null;
        public INotificationManager Notifications => null;
        public object HC => null;
        public IWebDispatcher Dispatcher => null;
        public ICubeRepositoryDispatcher DispatcherR => null;
        public object ConsensusNode => null;
    }

    /// <summary>
    /// A stream store whose ReadFile waits for the gate, so a test can end the response first,
    /// and tells when the content is open.
    /// </summary>
    private class GatedRepository : LocalStreamRepository, ILocalStreamRepository
    {
        public GatedRepository(string root) : base(root) { }

        public ManualResetEventSlim Gate { get; } = new ManualResetEventSlim();

        public ManualResetEventSlim Opened { get; } = new ManualResetEventSlim();

        public new Stream ReadFile(byte[] streamkey)
        {
            Gate.Wait();
            var stream = base.ReadFile(streamkey);
            Opened.Set();
            return stream;
        }
    }

    static ContingentKeyOperationTests()
    {
        NetworkAddressManager.Security.SetDefaultKey(System.Security.Cryptography.RSA.Create(2048));
    }

    private static byte[] Key(byte b) => Enumerable.Repeat(b, 32).ToArray();

    private static CubeContingentClient Connect(LocalNetworkAdapter adapter, KeyHost host)
    {
        new ServiceResolver(adapter).Start();
        host.ServicePublish("contingent-2");
        return new CubeContingentClient(new ContingentClientNode(adapter, "contingent-2"), null);
    }

    [Fact]
    public void HeadReportsTheKeysTheContingentDoesNotHold()
    {
        using var adapter = new LocalNetworkAdapter();
        var host = new KeyHost(adapter);
        host.Held.Add(Convert.ToBase64String(Key(1)));
        using var client = Connect(adapter, host);

        var missing = Task.Run(() => client.Head(new[] { Key(1), Key(2) }));
        var held = Task.Run(() => client.Head(Key(1)));

        Assert.True(missing.Wait(20000) && held.Wait(20000));
        Assert.Equal(new[] { Key(2) }, missing.Result);
        Assert.True(held.Result);
    }

    [Fact]
    public void ASubscribedKeysNotificationReachesTheListener()
    {
        using var adapter = new LocalNetworkAdapter();
        using var client = Connect(adapter, new KeyHost(adapter));
        var notified = new TaskCompletionSource<byte[]>();
        client.CreateNotificationListener("listener-1").Result.AnchorAttachment += (s, e) => notified.TrySetResult(e.AnchorKey);

        var subscribe = Task.Run(() => client.Subscribe(new SubscribeRequest { Add = new StreamKeySet().WithStreamKey(Key(3)) }));

        Assert.True(subscribe.Wait(20000) && notified.Task.Wait(20000));
        Assert.Equal(Key(3), notified.Task.Result);
    }

    [Fact]
    public void AMalformedPullReplicationResponseFailsTheRun()
    {
        var body = new RelayStream();
        body.Write(new byte[] { 0 }, 0, 1);
        body.Flush();
        var observer = new PullObserver();

        observer.Receive(new RelayMessage(body));

        Assert.True(SpinWait.SpinUntil(() => observer.State.ToString() == "Failed", 20000));
    }

    [Fact]
    public void APullReplicationReplyWithAFailureStatusFailsTheRun()
    {
        var body = new RelayStream();
        ReplicationFrameSerializer.SerializeResult(new ConsensusReplicationResult { Status = 1 }, body);
        body.Flush();
        var observer = new PullObserver(new PullContext());

        observer.Receive(new RelayMessage(body));

        Assert.True(SpinWait.SpinUntil(() => observer.State.ToString() == "Failed", 20000));
    }

    [Fact]
    public void AStorageGetReleasesTheContentFileItSent()
    {
        var lsr = new LocalStreamRepository(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName);
        var key = lsr.Put(new MemoryStream(new byte[] { 1, 2, 3 }));
        var request = new RelayMessage();
        new StorageCommandSerializer().SerializeCommand(request.Body, new GetRelayParameters { ContentKey = key });
        request.Body.Flush();

        var response = new FENRIVIKStorageService(NetworkAddressManager.AllocateAddress("S")).ProcessRequest(new CallContext { LSR = lsr }, request);
        ((RelayMessage)response).Body.CopyTo(Stream.Null);

        Assert.True(SpinWait.SpinUntil(() => { try { File.Open(lsr.DeriveCacheFileName(key), FileMode.Open, FileAccess.ReadWrite).Dispose(); return true; } catch (IOException) { return false; } }, 20000));
    }

    [Fact]
    public void AStorageGetWhoseRequesterIsGoneReleasesTheContentFile()
    {
        var lsr = new GatedRepository(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName);
        var key = lsr.Put(new MemoryStream(new byte[] { 1, 2, 3 }));
        var request = new RelayMessage();
        new StorageCommandSerializer().SerializeCommand(request.Body, new GetRelayParameters { ContentKey = key });
        request.Body.Flush();

        var response = new FENRIVIKStorageService(NetworkAddressManager.AllocateAddress("S")).ProcessRequest(new CallContext { LSR = lsr }, request);
        ((RelayMessage)response).Body.Dispose();
        lsr.Gate.Set();

        Assert.True(lsr.Opened.Wait(20000));
        Assert.True(SpinWait.SpinUntil(() => { try { File.Open(lsr.DeriveCacheFileName(key), FileMode.Open, FileAccess.ReadWrite).Dispose(); return true; } catch (IOException) { return false; } }, 20000));
    }
}
