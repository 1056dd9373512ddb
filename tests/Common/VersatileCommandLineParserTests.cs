using Common;
using Xunit;

namespace DRATAVELHostProgram.Tests.Common;

public class VersatileCommandLineParserTests
{
    [Fact]
    public void OptionsTakeTheirArgumentsAndOtherWordsGoToTheNonOptionRule()
    {
        // The rules of the host program's parser.
        var parser = new VersatileCommandLineParser();
        var properties = new List<string>();
        var actions = new List<string>();
        var verbose = false;
        parser.AddOptionRule(0, "-v|--verbose", _ => verbose = true);
        parser.AddOptionRule(1, "-p|--property", a => properties.Add(a[0]));
        parser.AddNonOptionRule(a => { if (a == "skip") return false; actions.Add(a); return true; });

        var unhandled = parser.Parse(new[] { "config", "--property", "HostName=h1", "-x", "skip", "-v", "-p", "ServiceName=s" }).ToArray();

        Assert.True(verbose);
        Assert.Equal(new[] { "HostName=h1", "ServiceName=s" }, properties);
        Assert.Equal(new[] { "config", "-x" }, actions);
        Assert.Equal(new[] { "skip" }, unhandled);
    }

    [Fact]
    public void CommandFileTextIsSplitOnWhiteSpaceAndMissingArgumentsFail()
    {
        var parser = new VersatileCommandLineParser();
        string file = null;
        parser.AddOptionRule(1, "-c", a => file = a[0]);

        Assert.Equal(new[] { "run" }, parser.Parse(" -c  x.config\n run "));
        Assert.Equal("x.config", file);
        Assert.Throws<ArgumentException>(() => parser.Parse(new[] { "run", "-c" }));
        Assert.Throws<ArgumentException>(() => parser.AddOptionRule(0, "-d|-c", _ => { }));
    }
}
