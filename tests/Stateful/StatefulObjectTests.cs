using BRIVOTEC.Infrastructure;
using Common;
using Common.Stateful;
using Communication.Monitoring;
using DRATAVEL.UI.STK;
using DRATAVEL.UI.STK.Devices;
using Xunit;

namespace DRATAVELHostProgram.Tests.Stateful;

/// <summary>
/// These machines log as they run, so they run apart from tests that read what followers wrote.
/// </summary>
[CollectionDefinition(nameof(StatefulObjectTests), DisableParallelization = true)]
[Collection(nameof(StatefulObjectTests))]
public class StatefulObjectTests
{
    [Fact]
    public async Task EchoStreamHandsWrittenBytesToAPendingRead()
    {
        var echo = new EchoStream();
        Assert.IsType<StatefulStream.Initial>(echo.State);

        var buffer = new byte[8];
        var read = echo.ReadAsync(buffer, 0, 8);
        echo.Write(new byte[] { 1, 2, 3 }, 0, 3);

        Assert.Equal(3, await read);
        Assert.Equal(new byte[] { 1, 2, 3 }, buffer.Take(3));
        Assert.IsType<StatefulStream.Writing>(echo.State);

        echo.Dispose();
        var error = Assert.Throws<InvalidOperationException>(() => echo.Read(buffer, 0, 8));
        Assert.Contains("E4051-20", error.Message);
        Assert.IsType<StatefulStream.Final>(echo.State);
    }

    [Fact]
    public async Task EchoStreamDisposeEndsAPendingReadAsEndOfStream()
    {
        var echo = new EchoStream();
        var read = echo.ReadAsync(new byte[8], 0, 8);
        echo.Dispose();

        Assert.Same(read, await Task.WhenAny(read, Task.Delay(5000)));
        Assert.Equal(0, await read);
    }

    private class KeypadDevice : IStkDevice
    {
        public event StkKeyInputEventHandler KeyInput;

        public Task Display(string text, string header, int options = 0) => Task.CompletedTask;

        public bool Press(string key)
        {
            var args = new StkKeyInputEventArgs(key);
            KeyInput?.Invoke(this, args);
            return args.WasHandled;
        }
    }

    [Fact]
    public async Task StkExecutiveShowsASelectScreenUntilAValidKey()
    {
        var flow = new StkFlow();
        flow.LoadXml("<flow><screen id='menu' header='Menu'><select><option value='a'>Alpha</option><option value='b'>Beta</option></select></screen></flow>");
        var device = new KeypadDevice();
        var stk = new StkExecutive(device, flow);

        var shown = stk.Show("menu");
        Assert.Equal("Showing", stk.State.GetType().Name);
        Assert.False(device.Press("7"));
        Assert.False(shown.IsCompleted);
        Assert.True(device.Press("2"));

        var result = await shown;
        Assert.True(result.Accepted);
        Assert.Equal(1, result.Selection);
        Assert.Equal("b", result.Text);
        Assert.IsType<StatefulObject.Initial>(stk.State);

        var missing = await Assert.ThrowsAsync<ArgumentException>(() => stk.Show("missing"));
        Assert.Contains("E4730-05", missing.Message);
    }

    private class BrokenDevice : IStkDevice
    {
        public event StkKeyInputEventHandler KeyInput { add { } remove { } }

        public async Task Display(string text, string header, int options = 0)
        {
            await Task.Yield();
            throw new InvalidOperationException("no console");
        }
    }

    [Fact]
    public async Task StkExecutiveFailsTheShowWhenTheDeviceCannotDisplay()
    {
        var flow = new StkFlow();
        flow.LoadXml("<flow><screen id='menu' header='Menu'><select><option value='a'>Alpha</option></select></screen></flow>");
        var stk = new StkExecutive(new BrokenDevice(), flow);

        var shown = stk.Show("menu");
        Assert.Same(shown, await Task.WhenAny(shown, Task.Delay(10000)));
        var error = await Assert.ThrowsAsync<ApplicationException>(() => shown);
        Assert.Contains("E4730-08", error.Message);
    }

    [Fact]
    public async Task WaitableEventQueueCompletesEveryParkedEventWithItsResult()
    {
        var queue = new WaitableEventQueue<WaitableEventTask<int>>();
        var first = new WaitableEventTask<int>();
        var second = new WaitableEventTask<int>();
        Assert.True(queue.Enqueue(first));
        Assert.False(queue.Enqueue(first));
        queue.Enqueue(second);

        var detached = queue.Detach();
        Assert.True(queue.IsEmpty);
        detached.Complete(null, e => e.Result = 5);
        Assert.Equal(5, await first.Task);
        Assert.Equal(5, second.WaitAndValidate().Result);

        var failed = new WaitableEventTask<int>();
        queue.Enqueue(failed);
        queue.Complete(new TimeoutException("late"));
        Assert.Throws<TimeoutException>(() => failed.WaitAndValidate());
        Assert.True(failed.Task.IsFaulted);
    }

    [Fact]
    public async Task TimerSchedulerCallsBackOnlyTheLatestTimeoutOfAKey()
    {
        using var timers = new TimerScheduler();
        var fired = new WaitableEventTask<string>();
        timers.SetTimeout("key", 0.05, () => { fired.Result = "first"; fired.Complete(); });
        timers.SetTimeout("key", 0.1, () => { fired.Result = "second"; fired.Complete(); });
        Assert.Equal("second", await fired.Task);

        timers.SetTimeout("other", 0.05, () => fired.Complete(new InvalidOperationException()));
        Assert.True(timers.CancelTimeout("other"));
        Assert.False(timers.CancelTimeout("other"));
    }

    [Fact]
    public void AFailedClientIsBlockedForTheRetryDelayUntilItSucceeds()
    {
        var client = new NetworkClientBlacklist().Lookup("192.0.2.7");
        client.ReportEvent(false, "login");
        Assert.True(client.IsBlocked);
        Assert.InRange((client.BlockedUntil - DateTime.UtcNow).TotalSeconds, 1, 5);

        client.ReportEvent(true, "login");
        Assert.False(client.IsBlocked);
    }
}
