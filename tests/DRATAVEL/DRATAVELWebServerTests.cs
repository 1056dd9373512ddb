using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DRATAVEL.Data;
using DRATAVEL.Network;
using Xunit;

namespace DRATAVELHostProgram.Tests.DRATAVEL;

public class DRATAVELWebServerTests : IDisposable
{
    // The host's web server with its own dispatcher and handler; only Dispatcher.Initialize is
    // left out, as it installs the database schema, which needs the native SQL engine.
    private class WebServer : DRATAVELWebServer
    {
        protected override void OnBeforeStart() => AddHandlerMapping("/", new DRATAVELWebHandler(Dispatcher));
    }

    private readonly WebServer _server;
    private readonly string _location;

    public DRATAVELWebServerTests()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        _server = new WebServer { Port = port };
        _server.Start();
        _location = "http://127.0.0.1:" + port + "/";
    }

    public void Dispose() => _server.Dispose();

    [Fact]
    public async Task NotificationListenerOverWebSocketReceivesTheAnchorsOfItsUser()
    {
        var client = new CubeHttpClient { Location = _location };
        var listener = await client.CreateNotificationListener("i1");
        var received = new TaskCompletionSource<byte[]>();
        listener.AnchorAttachment += (s, e) => received.TrySetResult(e.AnchorKey);

        // The listener registers when the server has read its control message, so the
        // notification is repeated until it arrives.
        var anchor = new byte[] { 7, 8, 9 };
        for (var i = 0; i < 20 && !received.Task.IsCompleted; i++)
        {
            _server.Dispatcher.Notifications.SendNotification(new NotificationIndication
            {
                AnchorKey = anchor,
                Recipients = new List<NotificationRecipient> { new NotificationRecipient { UserName = "anonymous" } },
            });
            await Task.WhenAny(received.Task, Task.Delay(500));
        }

        Assert.True(received.Task.IsCompleted);
        Assert.Equal(anchor, received.Task.Result);
        listener.Dispose();
    }
}
