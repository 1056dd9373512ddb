using System.Net;
using System.Net.Sockets;
using Common;
using Common.Logging;
using Xunit;

namespace DRATAVELHostProgram.Tests.Logging;

public class HttpLogMessageForwarderTests
{
    [Fact]
    public void SubmittedMessageIsPostedToTheCollector()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://localhost:{port}/log/");
        listener.Start();
        var paths = new List<string>();
        var received = Task.Run(() =>
        {
            while (true)
            {
                var context = listener.GetContext();
                paths.Add(context.Request.Url.AbsolutePath);
                var messages = context.Request.HttpMethod == "POST"
                    ? new LogMessageBinarySerializer().DeserializeFromStream(context.Request.InputStream).ToList()
                    : null;
                context.Response.Close();
                var found = messages?.FirstOrDefault(m => m.Header == "W0002-01: forwarded");
                if (found != null)
                    return found;
            }
        });

        LogContext.Default.AddFollower(new HttpLogMessageForwarder($"http://localhost:{port}/log/"));
        Log.CreateWarning().WithHeader("W0002-01: forwarded").WithData("detail").Submit();

        Assert.True(received.Wait(TimeSpan.FromSeconds(20)));
        Assert.Equal(new[] { "/log/setup", "/log/submit" }, paths.Take(2));
        Assert.Equal(LogSeverity.Warning, received.Result.Severity);
        Assert.Equal(LogContext.Default.Application, received.Result.Application);
        Assert.Equal("detail", received.Result.Body.Single().Content);
    }
}

public class HttpLogMessageForwarderDisposeTests
{
    [Fact]
    public void DisposeEndsWhenTheCollectorFailsWhileConnecting()
    {
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        var port = ((IPEndPoint)silent.LocalEndpoint).Port;
        var forwarder = new HttpLogMessageForwarder($"http://127.0.0.1:{port}/log/");

        forwarder.Submit(new LogMessage(LogSeverity.Warning) { Header = "W0002-02: unsent" }, default);
        var accepted = silent.AcceptTcpClient(); // the setup probe waits for an answer that never comes
        var disposed = Task.Run(() => forwarder.Dispose());
        Thread.Sleep(500);
        accepted.Close();
        silent.Stop();

        Assert.True(disposed.Wait(TimeSpan.FromSeconds(15)));
    }

    [Fact]
    public void DisposeEndsWhenTheCollectorAnswersWhileConnecting()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://localhost:{port}/log/");
        listener.Start();
        var forwarder = new HttpLogMessageForwarder();

        forwarder.Connect($"http://localhost:{port}/log/");
        var setup = listener.GetContext(); // the setup probe, answered only after Dispose began
        var disposed = Task.Run(() => forwarder.Dispose());
        Thread.Sleep(500);
        setup.Response.Close();

        Assert.True(disposed.Wait(TimeSpan.FromSeconds(15)));
    }
}
