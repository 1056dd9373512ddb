using Common;
using Xunit;

namespace DRATAVELHostProgram.Tests.Common;

public class EventStateMachineTests
{
    private class Machine : EventStateMachine<object, string>
    {
        public bool FailNext;

        protected override void OnBeforeEventProcess(object e)
        {
            if (FailNext)
            {
                FailNext = false;
                throw new InvalidOperationException("hook failed");
            }
        }
    }

    [Fact]
    public void EventsAreStillProcessedAfterAHookThrew()
    {
        var machine = new Machine();
        var handled = new List<string>();
        machine.AddHandler<string>(handled.Add);

        machine.FailNext = true;
        Assert.Throws<InvalidOperationException>(() => machine.QueueEvent("first"));
        machine.QueueEvent("second");

        Assert.Equal(new[] { "second" }, handled);
        Assert.False(machine.IsProcessing);
    }

    [Fact]
    public void WaitableEventQueuedAfterDisposeIsCompletedWithAnError()
    {
        var machine = new Machine();
        machine.Dispose();

        var e = new WaitableEvent();
        machine.QueueEvent(e);

        Assert.True(e.IsCompleted);
        Assert.IsType<ObjectDisposedException>(e.Error);
    }
}
