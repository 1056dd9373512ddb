using System;
using System.Threading.Tasks;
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
}
