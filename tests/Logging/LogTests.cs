using Common;
using Common.Logging;
using Xunit;

namespace DRATAVELHostProgram.Tests.Logging;

public class LogTests
{
    private class CollectingFollower : ILogFollower
    {
        public readonly List<ILogMessage> Messages = new();
        public void Submit(ILogMessage message, LogMessageSubmitOptions options) => Messages.Add(message);
    }

    private class FailingFollower : ILogFollower
    {
        public void Submit(ILogMessage message, LogMessageSubmitOptions options)
        {
            if (message.Header.StartsWith("W0001-01"))
                throw new IOException("disk full");
        }
    }

    [Fact]
    public void SubmittedMessageReachesEveryWorkingFollowerAboveTheMinimumSeverity()
    {
        var first = new CollectingFollower();
        var second = new CollectingFollower();
        LogContext.Default.AddFollower(first);
        LogContext.Default.AddFollower(new FailingFollower());
        LogContext.Default.AddFollower(second);
        LogContext.Default.AddFollower(first);

        Log.CreateWarning().WithHeader("W0001-01: item {0} failed:", 7).WithData("detail", null).WithExceptionData(new InvalidOperationException("broken")).Submit();
        Log.Create(LogSeverity.Undefined).WithHeader("below the minimum severity").Submit();
        Log.Trace("T0001-04: output asked for"); // Trace is below Debug, yet passes

        var message = Assert.Single(first.Messages, m => m.Header.StartsWith("W0001-01"));
        Assert.Contains(message, second.Messages);
        Assert.Equal("W0001-01: item 7 failed:", message.Header);
        Assert.Equal(LogSeverity.Warning, message.Severity);
        Assert.Equal("detail", message.Body[0].Content);
        Assert.Contains("broken", (string)message.Body[1].Content);
        Assert.False(string.IsNullOrEmpty(message.Application));
        Assert.DoesNotContain(first.Messages, m => m.Header == "below the minimum severity");
        Assert.Contains(second.Messages, m => m.Header == "T0001-04: output asked for");
    }

    [Fact]
    public void FollowersPrintInTheDefaultFormat()
    {
        var file = Path.GetTempFileName();
        var console = new StringWriter();
        var stdout = Console.Out;
        Console.SetOut(console);
        try
        {
            LogContext.Default.AddFollower(new LocalFileLogWriter(file));
            LogContext.Default.AddFollower(new ConsoleLogFollower());
            Log.CreateInformation().WithHeader("M0001-02: first {{braces}} {0}", "line").WithData("two\nlines").Submit();
            Log.DefaultFormat = LogPrinterFormat.Parsable;
            Log.CreateError().WithHeader("E0001-03: tab\there").WithData("two\nlines").Submit();
        }
        finally
        {
            Log.DefaultFormat = LogPrinterFormat.Compact;
            Console.SetOut(stdout);
        }

        var lines = File.ReadAllLines(file).ToList();
        var first = lines.FindIndex(l => l.EndsWith("Information M0001-02: first {braces} line"));
        Assert.Equal(new[] { "    two", "    lines" }, lines.Skip(first + 1).Take(2));
        var parsable = Assert.Single(lines, l => l.Contains("E0001-03"));
        Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-dd"), parsable);
        Assert.EndsWith("\tE0001-03: tab\\there\ttwo\\nlines", parsable);
        Assert.Contains("M0001-02: first {braces} line", console.ToString());
        File.Delete(file);
    }

    private class ParentTraceFlag { }
    private class ChildTraceFlag : ParentTraceFlag { }

    [Fact]
    public void TraceFlagIncludesItsSubclasses()
    {
        Assert.False(ClassTrace.IsTraceEnabled(typeof(ChildTraceFlag)));
        Assert.True(ClassTrace.SetTrace(typeof(ParentTraceFlag), true));
        Assert.False(ClassTrace.SetTrace(typeof(ParentTraceFlag), true));
        Assert.True(typeof(ChildTraceFlag).IsTraceEnabled());
        Assert.True(Log.AutoTrace);
        Assert.True(ClassTrace.SetTrace(typeof(ParentTraceFlag), false));
        Assert.False(ClassTrace.IsTraceEnabled(typeof(ChildTraceFlag)));
    }

    [ObjectDebugCompact]
    private class Address
    {
        public string Host = "example";
        public override string ToString() => "addr:" + Host;
    }

    private class Request
    {
        public string Name { get; set; } = "get";
        public Address Target { get; } = new();
        public int[] Ports { get; } = { 80, 443 };
        public Request Self => this;
        public object Broken => throw new InvalidOperationException("no value");
    }

    [Fact]
    public void DebugStringExpandsMembersAndKeepsCompactOnesShort()
    {
        var text = new Request().ToDebugString();

        Assert.Equal(string.Join("\n",
            "Name: \"get\"",
            "Target: addr:example",
            "Ports: [Int32[]]",
            "    - 80",
            "    - 443",
            "Self: " + typeof(Request).FullName,
            "Broken: \"<no value>\""), text);
    }
}
