using System;
using System.Threading;
using System.Threading.Tasks;
using Common.Stateful;
using DORLERIA.Shell;
using Xunit;

namespace DRATAVELHostProgram.Tests.DORLERIA;

public class FspServiceManagerTests
{
    [Fact]
    public void DisposeReturnsOnceItHasBeenProcessed()
    {
        var manager = new FspServiceManager(null);

        Assert.True(Task.Run(manager.Dispose).Wait(TimeSpan.FromSeconds(10)));
    }

    [Fact]
    public void LeavesStartingOnceItsWorkerHasEnded()
    {
        var manager = new FspServiceManager(null);

        manager.Start(); // no FSP driver here, so the worker ends at once

        Assert.True(SpinWait.SpinUntil(() => manager.State is StatefulObject.Final, TimeSpan.FromSeconds(10)));
        manager.Dispose();
    }
}
