using Common;
using Xunit;

namespace DRATAVELHostProgram.Tests.Common;

public class VersatileCommandLineParserTests
{
    [Fact]
    public void AppliesOptionRulesAndReturnsWordsNoRuleTook()
    {
        string server = null;
        var verbose = 0;
        var actions = new List<string>();
        var parser = new VersatileCommandLineParser();
        parser.AddOptionRule(0, "-v|--verbose", _ => verbose++);
        parser.AddOptionRule(1, "-s|--server", a => server = a[0]);
        parser.AddNonOptionRule(a => { if (a == "odd") return false; actions.Add(a); return true; });

        Assert.Equal(new[] { "odd" }, parser.Parse("-v start  --server  cube1 odd --verbose"));
        Assert.Equal(2, verbose);
        Assert.Equal("cube1", server);
        Assert.Equal(new[] { "start" }, actions);
        Assert.Throws<ArgumentException>(() => parser.Parse(new[] { "--server" }));
        Assert.Throws<ArgumentException>(() => parser.Parse(new[] { "-x" }));

        var shell = new VersatileCommandLineParser { StopAfterNonOption = true };
        shell.AddOptionRule(0, "-v", _ => verbose++);
        Assert.Equal(new[] { "ls", "-v" }, shell.Parse(new[] { "-v", "ls", "-v" }));
    }
}
