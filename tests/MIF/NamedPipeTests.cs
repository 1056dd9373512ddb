using System.Diagnostics;
using DRATAVEL.MIF;
using IXRENIX.Monitor;
using MIF;
using MIF.Converters;
using MIF.Extensions;
using MIF.Logging.Data;
using MIF.Serialization;
using Xunit;

namespace DRATAVELHostProgram.Tests.MIF;

public class NamedPipeTests
{
    [Fact]
    public void MonitorQueriesProviderOverNamedPipe()
    {
        var process = Process.GetCurrentProcess();
        DRATAVELMIF.Start();
        var proxy = Connect(process);

        Assert.True(proxy.IsConnected, proxy.Error?.ToString());
        Assert.Equal(process.Id, proxy.RemoteStatus.ProcessID);
        var result = Query(proxy, "Performance");
        var self = result.ExtractRecords<PerformanceMonitorMI>().Single();
        Assert.Equal(Environment.ProcessorCount, self.NumberOfProcessors);
        Assert.Equal("Performance", result.ContainerPath);

        var error = Query(proxy, "NoSuchSource");
        Assert.Contains("E4109-04", error.ErrorMessage);
        proxy.Dispose();
    }

    [Fact]
    public void FrameIsReadOnlyWhenAllOfItArrived()
    {
        var frame = new MemoryStream();
        new MISerializer().SerializeFrame(new MIResult { Origin = "o" }.WithErrorMessage("failed"), frame);
        var bytes = frame.ToArray();

        var input = new MemoryStream();
        input.Write(bytes, 0, bytes.Length - 1);
        Assert.False(new MISerializer().IsFrameComplete(input));
        input.Write(bytes, bytes.Length - 1, 1);
        Assert.True(new MISerializer().IsFrameComplete(input));

        var result = (MIResult)new MISerializer().DeserializeFrame(input);
        Assert.Equal(("o", "failed", null), (result.Origin, result.ErrorMessage, result.RecordSets));
    }

    private static MINamedPipeProxy Connect(Process process)
    {
        var proxy = new MINamedPipeProxy(process.Id, MIPipeNameGenerator.GetPipeName(process.Id), process);
        proxy.Start();
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (!proxy.IsConnected && DateTime.UtcNow < deadline)
            Thread.Sleep(50);
        return proxy;
    }

    private static MIResult Query(MINamedPipeProxy proxy, string path)
    {
        var query = proxy.Query(new MIQuery(path));
        Assert.True(query.Wait(TimeSpan.FromSeconds(10)));
        return query.Result;
    }
}
