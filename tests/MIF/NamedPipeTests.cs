using System.Diagnostics;
using DRATAVEL.MIF;
using IXRENIX.Monitor;
using MIF;
using MIF.Converters;
using MIF.Extensions;
using MIF.Logging.Data;
using Xunit;

namespace DRATAVELHostProgram.Tests.MIF;

public class NamedPipeTests
{
    [Fact]
    public void MonitorQueriesProviderOverNamedPipe()
    {
        var process = Process.GetCurrentProcess();
        DRATAVELMIF.Start();

        var proxy = new MINamedPipeProxy(process.Id, MIPipeNameGenerator.GetPipeName(process.Id), process);
        proxy.Start();
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (!proxy.IsConnected && DateTime.UtcNow < deadline)
            Thread.Sleep(50);

        Assert.True(proxy.IsConnected, proxy.Error?.ToString());
        Assert.Equal(process.Id, proxy.RemoteStatus.ProcessID);
        var query = proxy.Query(new MIQuery("Performance"));
        Assert.True(query.Wait(TimeSpan.FromSeconds(10)));
        var result = query.Result;
        var self = result.ExtractRecords<PerformanceMonitorMI>().Single();
        Assert.Equal(Environment.ProcessorCount, self.NumberOfProcessors);
        Assert.Equal("Performance", result.ContainerPath);
        proxy.Dispose();
    }
}
