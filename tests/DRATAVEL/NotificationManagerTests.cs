using System.Collections.Generic;
using System.Threading;
using DRATAVEL.Data;
using DRATAVEL.Network;
using Xunit;

namespace DRATAVELHostProgram.Tests.DRATAVEL;

public class NotificationManagerTests
{
    // Created by name, as the consensus node's notification mapper creates it.
    private static INotificationManager CreateManager()
        => (INotificationManager)System.Activator.CreateInstance(typeof(INotificationManager).Assembly.GetType("DRATAVEL.Network.NotificationManager"));

    [Fact]
    public void ForwardsAnAnchorOnceToEachRegisteredRecipientOnTheNextTick()
    {
        var manager = CreateManager();
        var alice = new Receiver("alice", "i1");
        manager.RegisterReceiver(alice);
        var anchor = new byte[] { 1, 2, 3 };

        manager.SendNotification(new NotificationIndication { AnchorKey = anchor, Recipients = new List<NotificationRecipient> { new NotificationRecipient { UserName = "alice" }, new NotificationRecipient { UserName = "bob" } } });
        manager.SendNotification(new NotificationIndication { AnchorKey = new byte[] { 1, 2, 3 }, Recipients = new List<NotificationRecipient> { new NotificationRecipient { UserName = "alice" } } });

        Assert.True(alice.Forwarded.Wait(10000));
        Thread.Sleep(1500);
        Assert.Equal(new[] { anchor }, alice.Anchors);
    }

    [Fact]
    public void AcquiringWithoutFactoryFindsOnlyRegisteredReceivers()
    {
        var manager = CreateManager();
        var alice = new Receiver("alice", "i1");

        Assert.Null(manager.AcquireReceiver("alice", "i1"));
        Assert.Same(alice, manager.AcquireReceiver("alice", "i1", () => alice));
        Assert.Same(alice, manager.AcquireReceiver("alice", "i1"));
    }

    private class Receiver : INotificationReceiver
    {
        public Receiver(string username, string instance) { UserName = username; Instance = instance; }
        public string UserName { get; }
        public string Instance { get; }
        public readonly List<byte[]> Anchors = new List<byte[]>();
        public readonly SemaphoreSlim Forwarded = new SemaphoreSlim(0);
        public void ForwardNotification(byte[] anchorkey) { lock (Anchors) Anchors.Add(anchorkey); Forwarded.Release(); }
    }
}
