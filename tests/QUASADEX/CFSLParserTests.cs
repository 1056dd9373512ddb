using QUASADEX.Commands;
using QUASADEX.Commands.Security;
using QUASADEX.Language;
using Xunit;

namespace DRATAVELHostProgram.Tests.QUASADEX;

public class CFSLParserTests
{
    [Fact]
    public void ParsesACommandTextIntoTheCommandWithItsFieldsSet()
    {
        var parser = new CFSLParser(new[] { typeof(AuthorityStatusCommand) });

        var command = Assert.IsType<AuthorityStatusCommand>(parser.Parse("authority status $ca chain 'two'"));

        Assert.Equal("ca", Assert.IsType<AssetIdentifier>(command.Subject).Key);
        Assert.Equal(new object[] { "chain", "two" }, command.Arguments);
    }

    [Fact]
    public void DollarNamesAnAssetAndAtSignAVariable()
    {
        var parser = new CFSLParser(new[] { typeof(AuthorityStatusCommand) });

        Assert.Equal("ca", Assert.IsType<AssetIdentifier>(((AuthorityStatusCommand)parser.Parse("authority status $ca")).Subject).Key);
        Assert.Equal("v", Assert.IsType<VariableIdentifier>(((AuthorityStatusCommand)parser.Parse("authority status @v")).Subject).Key);
    }
}
